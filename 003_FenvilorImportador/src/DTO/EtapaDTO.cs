/*
 * Mutable record for one stage: its code, default and current descriptions, and inactive flag, all
 * held as strings.
 */
namespace FenvilorImportador.DTO
{
    public record EtapaDTO
    {
        public string cCodigo { get; set; }
        public string cDescrPadrao { get; set; }
        public string cDescricao { get; set; }
        public string cInativo { get; set; }

        /// <summary>
        /// Every field starts as an empty string, never null.
        /// </summary>
        public EtapaDTO()
        {
            cCodigo = string.Empty;
            cDescrPadrao = string.Empty;
            cDescricao = string.Empty;
            cInativo = string.Empty;
        }
    }
}
