/*
 * Lookup helpers over the DadosDaEmpresa registries: the string-keyed ones share Consultar, the
 * seller lookup uses a long key, and returns are merged by summing. A null code always yields null
 * before the dictionary is touched, since TryGetValue would throw on a null key.
 */
using FenvilorImportador.Models;

namespace FenvilorImportador.Extensions;

/// <summary>
/// Consultas aos cadastros de DadosDaEmpresa; cada uma devolve null quando não encontra o código.
/// </summary>
public static class DadosDaEmpresaExtensions
{
    public static Cliente? ConsultarCliente(this Dictionary<string, Cliente> clientes, string? codigoCliente) => Consultar(clientes, codigoCliente);

    public static Produto? ConsultarProduto(this Dictionary<string, Produto> produtos, string? codigoProduto) => Consultar(produtos, codigoProduto);

    public static Pedido? ConsultarPedido(this Dictionary<string, Pedido> pedidos, string? codigoPedido) => Consultar(pedidos, codigoPedido);

    public static OrdemServico? ConsultarOS(this Dictionary<string, OrdemServico> ordensServico, string? codigoOS) => Consultar(ordensServico, codigoOS);

    public static Vendedor? ConsultarVendedor(this Dictionary<long, Vendedor> vendedores, long? codigoVendedor) =>
        codigoVendedor != null && vendedores.TryGetValue(codigoVendedor.Value, out var vendedor) ? vendedor : null;

    /// <summary>
    /// A devolução daquele produto contra o pedido de venda (codigoPedidoOrigem); várias devoluções
    /// são somadas em uma só.
    /// </summary>
    public static Devolucao? ConsultarDevolucao(this List<Devolucao> devolucoes, string codigoPedido, string codigoProduto)
    {
        // Both the order code and the product code must match exactly, compared ordinally.
        var encontradas = devolucoes.Where(x => x.codigoPedidoOrigem == codigoPedido && x.codigoProduto == codigoProduto).ToList();
        if (encontradas.Count == 0)
            return null;

        // The first match supplies every other field; for example, returns with qtde 2 and 3 give
        // one record with qtde 5 and the first one's remaining values.
        return encontradas[0] with
        {
            qtde = encontradas.Sum(x => x.qtde),
            valorTotalItem = encontradas.Sum(x => x.valorTotalItem),
            custoTotal = encontradas.Sum(x => x.custoTotal),
        };
    }

    private static T? Consultar<T>(Dictionary<string, T> cadastro, string? codigo) where T : class =>
        codigo != null && cadastro.TryGetValue(codigo, out var valor) ? valor : null;
}
