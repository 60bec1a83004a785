/*
 * Defines two records: CNPJ, a positional start/end pair with value equality, and Devolucao, a
 * settable returned-item model whose text form is used for display.
 */
namespace FenvilorImportador.Models
{
    public record CNPJ(string Comeco, string Fim);

    public record Devolucao
    {
        /// <summary>
        /// String codes default to empty rather than null.
        /// </summary>
        public string codigoPedido { get; set; } = string.Empty;

        public string codigoPedidoOrigem { get; set; } = string.Empty;

        public string codigoProduto { get; set; } = string.Empty;

        public decimal qtde { get; set; }

        public decimal valorTotalItem { get; set; }

        public decimal custoTotal { get; set; }

        /// <summary>
        /// The text form leaves out custoTotal.
        /// </summary>
        public override string ToString()
        {
            return $"Pedido: {codigoPedido}, PedOrigem: {codigoPedidoOrigem}, Produto: {codigoProduto}, Qtde:{qtde}, ValorTotal:{valorTotalItem}";
        }
    }
}
