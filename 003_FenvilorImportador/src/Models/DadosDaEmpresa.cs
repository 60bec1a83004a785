/*
 * Bundles every data set imported for one company. Orders, clients, products and service orders
 * are keyed by string codes, and sellers by numeric code. Every member is required and init-only,
 * so all of them must be supplied when the object is built.
 */
using Newtonsoft.Json.Linq;

namespace FenvilorImportador.Models
{
	public class DadosDaEmpresa
	{
		public required Dictionary<string, Pedido> Pedidos { get; init; }

		public required Dictionary<string, Cliente> Clientes { get; init; }

		public required Dictionary<string, Produto> Produtos { get; init; }

		public required Dictionary<string, OrdemServico> OrdensDeServico { get; init; }

		public required Dictionary<long, Vendedor> Vendedores { get; init; }

		public required List<Devolucao> Devolucoes { get; init; }

		public required List<JToken> NotasVenda { get; init; }

		public required List<JToken> NotasRemessa { get; init; }

		public required List<JToken> NotasImportadas { get; init; }

		public required List<JToken> NotasServico { get; init; }

		public required List<EtapaFaturamento> Etapas { get; init; }
	}
}
