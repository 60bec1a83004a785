/*
 * Downloads every sales order of one company from a paged remote API. Page 1 is read first only
 * for its totals. Each page is then fetched in turn, with a wait before every request and up to
 * five attempts per page. Each order is built from the JSON, and its seller and products are
 * resolved through the lookups in entidades. Any failure is logged and rethrown to the caller.
 */
using System.Globalization;
using Newtonsoft.Json.Linq;
using Fenvilor.Core;
using FenvilorImportador.Helpers;
using FenvilorImportador.Models;
using FenvilorImportador.Services;
using Salescope.Helpers;
using Serilog;

namespace FenvilorImportador.Repositories;

public static class PedidoRepository
{
	public static async Task<List<Pedido>> GetAllAsync(Empresa empresa, Entidades entidades, bool abateImpostos, ILogger log)
	{
		try
		{
			log.Debug("[Retorna pedidos {0}]: Iniciando...", empresa.Nome);

			var pedidos = new List<Pedido>();
			var timerRequisicao = new TimerRequisicao(4, 100);

			// A null response yields zero totals, so the method returns an empty list. Page 1 is
			// fetched again inside the loop.
			var (totalDeRegistros, totalDePaginas) = await ObterRegistrosPaginasTotais();
			if (totalDeRegistros == 0)
			{
				return new List<Pedido>();
			}

			for (var pagina = 1; pagina <= totalDePaginas; pagina++)
			{
				// The wait runs before every page request, including the first.
				await timerRequisicao.Esperar();

				var pedidosPagina = await BuscarPaginaPedido(pagina);
				pedidos.AddRange(pedidosPagina);

				log.Debug("[Retorna pedidos {0}]: Página {1} de {2} baixada", empresa.Nome, pagina, totalDePaginas);
			}

			log.Debug("[Retorna pedidos {0}]: {1} pedidos encontrados", empresa.Nome, pedidos.Count);
			return pedidos;
		}
		catch (Exception ex)
		{
			log.Error(ex, "[Retorna pedidos]: Erro");
			throw;
		}

		// Captures empresa, entidades, abateImpostos and log from the enclosing method. The page
		// list is rebuilt inside each attempt, so a failed attempt leaves no partial orders
		// behind. Each failure waits 10 seconds; if all five attempts fail, that adds up to 50
		// seconds before the exception.
		async Task<List<Pedido>> BuscarPaginaPedido(int pagina)
		{
			var tentativa = 1;
			var maxTentativas = 5;

			while (tentativa <= maxTentativas)
			{
				try
				{
					var _pedidos = new List<Pedido>();

					var jsonPedidos = await ConsultarListaPedidos(empresa.ApiKey, empresa.ApiSecret, pagina);

					// A null response gives an empty array, so the page contributes no orders. A
					// missing or non-array key throws, which sends the page into a retry.
					var listaPedidos = jsonPedidos != null ? (JArray)jsonPedidos["pedido_venda_produto"]! : new JArray();

					foreach (var listaPedido in listaPedidos)
					{
						// A code of 0 means no seller and is not logged. A nonzero code missing
						// from the lookup is logged. Both cases end with the name "ND".
						var codigoVendedor = (long)listaPedido["informacoes_adicionais"]!["codVend"]!;

						entidades.Vendedores.TryGetValue(codigoVendedor, out var vendedor);
						if (codigoVendedor != 0 && vendedor == null)
						{
							log.Warning("Vendedor não encontrado para o pedido {0} da empresa {1}", (string)listaPedido["cabecalho"]!["numero_pedido"]!, empresa.Nome);
						}
						var nomeVendedor = vendedor?.nome ?? "ND";

						// Both dates are parsed with pt-BR culture, so day comes before month. An
						// unparseable value throws and the page is retried.
						var pedido = new Pedido()
						{
							codigoPedido = (string)listaPedido["cabecalho"]!["codigo_pedido"]!,
							numeroPedido = (string)listaPedido["cabecalho"]!["numero_pedido"]!,
							codigoCliente = (string)listaPedido["cabecalho"]!["codigo_cliente"]!,
							bloqueado = (string)listaPedido["cabecalho"]!["bloqueado"]!,
							etapa = (string)listaPedido["cabecalho"]!["etapa"]!,
							autorizado = (string)listaPedido["infoCadastro"]!["autorizado"]!,
							cancelado = (string)listaPedido["infoCadastro"]!["cancelado"]!,
							denegado = (string)listaPedido["infoCadastro"]!["denegado"]!,
							faturado = (string)listaPedido["infoCadastro"]!["faturado"]!,
							codigoVendedor = codigoVendedor,
							nomeVendedor = nomeVendedor,
							dataInclusao = Convert.ToDateTime((string)listaPedido["infoCadastro"]!["dInc"]!, CultureInfo.GetCultureInfo("pt-BR")),
							dataFaturamento = Convert.ToDateTime((string)listaPedido["infoCadastro"]!["dFat"]!, CultureInfo.GetCultureInfo("pt-BR")),
							itens = new List<PedidoProduto>()
						};

						var itensPedido = listaPedido["det"] as JArray;

						foreach (var itemPedido in itensPedido!)
						{
							// IPI and ICMS ST are copied onto the item as separate fields. A
							// missing tax key throws and retries the whole page.
							var valorIPI = (decimal)itemPedido!["imposto"]!["ipi"]!["valor_ipi"]!;
							var valorICMSSt = (decimal)itemPedido["imposto"]!["icms_st"]!["valor_icms_st"]!;

							// A null code, or one missing from the products lookup, leaves the
							// item's product null; the item is still added.
							var codigoProduto = (string)itemPedido["produto"]!["codigo_produto"]!;
							Produto? produto = null;
							if (codigoProduto != null)
							{
								entidades.Produtos.TryGetValue(codigoProduto, out produto);
							}

							// No subtraction happens here. abateImpostos only picks which JSON
							// field, valor_mercadoria or valor_total, is read into valorTotal.
							pedido.itens.Add(new PedidoProduto
							{
								produto = produto,
								quantidade = (decimal)itemPedido["produto"]!["quantidade"]!,
								valorDesconto = (decimal)itemPedido["produto"]!["valor_desconto"]!,
								valorUnitario = (decimal)itemPedido["produto"]!["valor_unitario"]!,
								//
								// Caso a configuração abateImpostos seja true,
								// o valor total do item é calculado subtraindo-se o valor de ICMSSt e de Ipi do valor total do item
								//
								valorTotal = (decimal)itemPedido["produto"]![abateImpostos ? "valor_mercadoria" : "valor_total"]!,
								percentualDesconto = (decimal)itemPedido["produto"]!["percentual_desconto"]!,
								valorIPI = valorIPI,
								valorICMSSt = valorICMSSt,
							});
						}

						if (pedido != null)
						{
							_pedidos.Add(pedido);
						}
					}

					return _pedidos;
				}
				catch (Exception ex)
				{
					log.Error(ex, "[Retorna pedidos]: Erro ao baixar página {0}. Tentativa {1} de {2}.", pagina, tentativa, maxTentativas);
					await Task.Delay(10000);
				}

				tentativa++;
			}

			// Reached only after all five attempts fail. The outer catch logs this and rethrows,
			// which ends the whole download.
			throw new Exception($"[Retorna pedidos]: Erro ao baixar página {pagina} dos pedidos da empresa {empresa.Nome}");
		}

		async Task<(int, int)> ObterRegistrosPaginasTotais()
		{
			var jsonPedidos = await ConsultarListaPedidos(empresa.ApiKey, empresa.ApiSecret, 1);
			if (jsonPedidos == null)
			{
				return (0, 0);
			}

			var totalRegistros = (int)jsonPedidos["total_de_registros"]!;
			var totalPaginas = (int)jsonPedidos["total_de_paginas"]!;

			return (totalRegistros, totalPaginas);
		}
	}

	/// <summary>
	/// Requests 200 orders per page. Errors are written to the console and rethrown, so the retry
	/// loop still sees them.
	/// </summary>
	private static async Task<JObject?> ConsultarListaPedidos(string apiKey, string apiSecret, int pagina)
	{
		try
		{
			var paramsChamada = new ParametroChamada("ListarPedidos", apiKey, apiSecret);
			paramsChamada.SetParam("pagina", pagina.ToString());
			paramsChamada.SetParam("registros_por_pagina", 200.ToString());
			paramsChamada.SetParam("apenas_importado_api", "N");
			return await APIServices.ConsultaPadrao<JObject>("produtos/pedido/", paramsChamada);
		}
		catch (Exception e)
		{
			Console.WriteLine(e.ToString());
			throw;
		}
	}
}
