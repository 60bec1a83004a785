/*
 * Mutable record grouping one operation's code and description with the list of stages it holds.
 */
namespace FenvilorImportador.DTO
{
    public record EtapaCadastroDTO
    {
        public string cCodOperacao { get; set; }
        public string cDescOperacao { get; set; }
        public List<EtapaDTO> etapas { get; set; }

        /// <summary>
        /// Fields start empty rather than null and keep that value when input omits them.
        /// </summary>
        public EtapaCadastroDTO()
        {
            cCodOperacao = string.Empty;
            cDescOperacao = string.Empty;
            etapas = [];
        }
    }
}
