/*
 * Holds the global switches read from the "parametros" key of the configuration file. These
 * initializers apply whenever a key is missing and fill a freshly created default file; only
 * UtilizaNFVenda starts true.
 */
using System.Text.Json.Serialization;

namespace Fenvilor.Core
{
    public class Parametros
    {
        [JsonPropertyName("utiliza-desconto-pedido")]
        public bool UtilizaDescontoPedido { get; set; } = false;

        [JsonPropertyName("utiliza-nf-venda")]
        public bool UtilizaNFVenda { get; set; } = true;

        [JsonPropertyName("utiliza-nf-servico")]
        public bool UtilizaNFServico { get; set; } = false;

        [JsonPropertyName("utiliza-pedidos-em-aberto")]
        public bool UtilizaPedidosEmAberto { get; set; } = false;

        [JsonPropertyName("utiliza-valor-frete")]
        public bool UtilizaValorFrete { get; set; } = false;

        [JsonPropertyName("abate-impostos")]
        public bool AbateImpostos { get; set; } = false;

        /// <summary>
        /// Empty by default; no code here checks that an output path was set.
        /// </summary>
        [JsonPropertyName("output")]
        public string ArquivoSaida { get; set; } = string.Empty;
    }
}
