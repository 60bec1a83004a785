/*
 * Downloads one company's full product catalogue, 100 products per page. When the company has
 * characteristics configured, each product is enriched with up to three characteristic values,
 * which costs one extra request per product. Results are returned keyed by CodigoProduto. There is
 * no retry: any failure is logged and rethrown.
 */
using Newtonsoft.Json.Linq;
using Fenvilor.Core;
using FenvilorImportador.Models;
using FenvilorImportador.Services;
using Salescope.Helpers;
using Serilog;

namespace FenvilorImportador.Repositories;

public static class ProdutoRepository
{
	const int QTD_REGISTROS_PAGINA = 100;
	const string NAO_DISPONIVEL = "ND";
	const string URL_PRODUTO = "geral/produtos/";
	const string URL_PRODUTO_CARACT = "geral/prodcaract/";

	public static async Task<Dictionary<string, Produto>> GetAllAsync(Preferencias preferencias, Empresa empresa, ILogger log)
	{
		try
		{
			log.Debug("[Retorna produtos {0}]: Iniciando...", empresa.Nome);

			var produtos = new List<Produto>();

			// Page 1 is read only for its totals; a null response or zero records returns an empty
			// dictionary. The loop fetches page 1 again.
			var jsonProdutos = await ConsultarListaProdutos(empresa.ApiKey, empresa.ApiSecret, 1);
			if (jsonProdutos == null)
			{
				return new Dictionary<string, Produto>();
			}
			var totalPaginas = (int)jsonProdutos["total_de_paginas"]!;
			if ((int)jsonProdutos["total_de_registros"]! == 0)
			{
				return new Dictionary<string, Produto>();
			}

			var timerRequisicao = new TimerRequisicao(4, QTD_REGISTROS_PAGINA);

			for (var pagina = 1; pagina <= totalPaginas; pagina++)
			{
				// The wait comes only before each page; the per-product characteristic requests
				// inside a page are not preceded by it.
				await timerRequisicao.Esperar();

				var jsonProduto = await ConsultarListaProdutos(empresa.ApiKey, empresa.ApiSecret, pagina);
				if (jsonProduto != null)
				{
					// A missing product list is treated as empty.
					var listaProdutos = (JArray?)jsonProduto["produto_servico_cadastro"] ?? new JArray();

					foreach (var produto_servico_cadastro in listaProdutos)
					{
						// Grupo, Fornecedor and Preco are not read from the response and stay
						// blank or zero. Any inativo value other than "N", including a missing
						// one, marks the product inactive.
						var produto = new Produto
						{
							CodigoProduto = (string)produto_servico_cadastro["codigo_produto"]!,
							Codigo = (string)produto_servico_cadastro["codigo"]!,
							Descricao = (string)produto_servico_cadastro["descricao"]!,
							Unidade = (string)produto_servico_cadastro["unidade"]!,
							Grupo = "",
							Inativo = (string)produto_servico_cadastro["inativo"]! != "N",
							Fornecedor = "",
							Marca = (string)produto_servico_cadastro["marca"]!,
							Preco = 0,
							Peso = (decimal)produto_servico_cadastro["peso_liq"]!,
							Linha = (string)produto_servico_cadastro["descricao_familia"],
						};

						// When no characteristics are configured, the categoria fields are left
						// untouched rather than set to "ND".
						if (empresa.Caracteristicas != null && empresa.Caracteristicas.Count > 0)
						{
							var json = await ConsultarProdutoCaracteristica(produto.CodigoProduto, empresa.ApiKey, empresa.ApiSecret);
							if (json != null)
							{
								JToken? jtoken = null;

								// Slots 1, 2 and 3 of Caracteristicas map to categoria1 to
								// categoria3. If a slot is absent, the nullable comparison never
								// matches and the category becomes "ND". Otherwise the first entry
								// with that nCodCaract supplies cConteudo.
								jtoken = json.Where(p => (int)p["nCodCaract"] == empresa.Caracteristicas.GetValueOrDefault(1)?.nCodCaract).FirstOrDefault();
								produto.categoria1 = jtoken != null ? (string)jtoken["cConteudo"] : NAO_DISPONIVEL;

								jtoken = json.Where(p => (int)p["nCodCaract"] == empresa.Caracteristicas.GetValueOrDefault(2)?.nCodCaract).FirstOrDefault();
								produto.categoria2 = jtoken != null ? (string)jtoken["cConteudo"] : NAO_DISPONIVEL;

								jtoken = json.Where(p => (int)p["nCodCaract"] == empresa.Caracteristicas.GetValueOrDefault(3)?.nCodCaract).FirstOrDefault();
								produto.categoria3 = jtoken != null ? (string)jtoken["cConteudo"] : NAO_DISPONIVEL;
							}
						}

						produtos.Add(produto);
					}

					log.Debug("[Retorna produtos {0}]: Página {1} de {2} baixada", empresa.Nome, pagina, totalPaginas);
				}
			}

			// ToDictionary throws on a repeated codigo_produto; the catch logs and rethrows that
			// error.
			return produtos.ToDictionary(x => x.CodigoProduto, x => x);
		}
		catch (Exception ex)
		{
			log.Error(ex, "[Retorna produtos]: Erro");
			throw;
		}
	}


	private static async Task<JObject?> ConsultarListaProdutos(string apiKey, string apiSecret, int pagina)
	{
		var paramsChamada = new ParametroChamada("ListarProdutos", apiKey, apiSecret);
		paramsChamada.SetParam("pagina", pagina.ToString());
		paramsChamada.SetParam("registros_por_pagina", QTD_REGISTROS_PAGINA.ToString());
		paramsChamada.SetParam("apenas_importado_api", "N");
		paramsChamada.SetParam("filtrar_apenas_omiepdv", "N");

		return await APIServices.ConsultaPadrao<JObject>(URL_PRODUTO, paramsChamada);
	}

	/// <summary>
	/// Only the first page of up to 100 characteristics is requested. The result is null when the
	/// response or its listaCaracteristicas key is missing.
	/// </summary>
	private static async Task<JArray?> ConsultarProdutoCaracteristica(string codigo, string apiKey, string apiSecret)
	{
		var paramsChamada = new ParametroChamada("ListarCaractProduto", apiKey, apiSecret);
		paramsChamada.SetParam("nPagina", "1");
		paramsChamada.SetParam("nRegPorPagina", QTD_REGISTROS_PAGINA.ToString());
		paramsChamada.SetParam("nCodProd", codigo);

		var json = await APIServices.ConsultaPadrao<JObject>(URL_PRODUTO_CARACT, paramsChamada);
		return (JArray?)json?["listaCaracteristicas"];
	}
}
