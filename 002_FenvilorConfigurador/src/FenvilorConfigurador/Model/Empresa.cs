/*
 * Holds one company's settings: name, API credentials, an optional date range, and four string
 * lists of CFOP codes and invoice numbers. Strings and lists start empty rather than null.
 */
namespace FenvilorConfigurador.Model
{
    public class Empresa
    {
        public string Nome { get; set; } = string.Empty;
        public string ApiKey { get; set; } = string.Empty;
        public string ApiSecret { get; set; } = string.Empty;
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
        public List<string> CfopIgnorar { get; set; } = new List<string>();
        public List<string> CfopExclusivo { get; set; } = new List<string>();
        public List<string> NfIgnorar { get; set; } = new List<string>();
        public List<string> NfseIgnorar { get; set; } = new List<string>();
    }
}
