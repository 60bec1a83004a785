/*
 * Describes one company entry of the JSON configuration: credentials, an optional date range,
 * string lists for CFOP and note exceptions, and a map of characteristics. JsonPropertyName fixes
 * the hyphenated keys, so changing an attribute stops existing files from reading that value.
 */
using System.Text.Json.Serialization;

namespace Fenvilor.Core
{
    public class Empresa
    {
        [JsonPropertyName("empresa")]
        public string Nome { get; set; } = string.Empty;

        [JsonPropertyName("api-key")]
        public string ApiKey { get; set; } = string.Empty;

        [JsonPropertyName("api-secret")]
        public string ApiSecret { get; set; } = string.Empty;

        /// <summary>
        /// Nullable, so an absent or null data-inicial key yields null rather than
        /// DateTime.MinValue.
        /// </summary>
        [JsonPropertyName("data-inicial")]
        public DateTime? DataInicial { get; set; }

        [JsonPropertyName("data-final")]
        public DateTime? DataFinal { get; set; }

        [JsonPropertyName("cfop-excecao")]
        public List<string> CfopIgnorar { get; set; } = [];

        [JsonPropertyName("cfop-restricao")]
        public List<string> CfopExclusivo { get; set; } = [];

        [JsonPropertyName("nf-excecao")]
        public List<string> NfIgnorar { get; set; } = [];

        [JsonPropertyName("nfse-excecao")]
        public List<string> NfseIgnorar { get; set; } = [];

        /// <summary>
        /// System.Text.Json parses the JSON object's string keys as ints, so a non-numeric key
        /// makes deserialization throw.
        /// </summary>
        [JsonPropertyName("caracteristicas")]
        public Dictionary<int, Caracteristica> Caracteristicas { get; set; } = [];
    }
}
