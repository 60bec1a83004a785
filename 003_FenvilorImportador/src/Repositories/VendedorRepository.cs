/*
 * Downloads all sellers of one company. Page 1 is read first for its totals. Then every page,
 * including page 1 again, is requested through a TaskLimiter, and all of those tasks are awaited
 * together. Results are collected in a ConcurrentBag and returned keyed by seller code, so page
 * order does not matter. Failures are logged with the company name and rethrown.
 */
using Newtonsoft.Json.Linq;
using Fenvilor.Core;
using FenvilorImportador.Models;
using FenvilorImportador.Services;
using Salescope.Helpers;
using Cyreren.Helpers;
using Serilog;
using System.Collections.Concurrent;

namespace FenvilorImportador.Repositories;

public static class VendedorRepository
{
	public static async Task<Dictionary<long, Vendedor>> GetAllAsync(Preferencias preferencias, Empresa empresa, ILogger log)
	{
		try
		{
			log.Debug("[Retorna vendedores {0}]: Iniciando...", empresa.Nome);

			var vendedores = new ConcurrentBag<Vendedor>();

			// A null response, or zero records, returns an empty dictionary before any paging
			// starts.
			var jsonVendedores = await ConsultarListaVendedores(empresa.ApiKey, empresa.ApiSecret, 1);
			if (jsonVendedores == null)
			{
				return new Dictionary<long, Vendedor>();
			}
			var totalPaginas = (int)jsonVendedores["total_de_paginas"]!;
			if ((int)jsonVendedores["total_de_registros"]! == 0)
			{
				return new Dictionary<long, Vendedor>();
			}

			// Limit the number of concurrent requests
			var limiter = new TaskLimiter(maxConcurrency: 1, TimeSpan.FromMilliseconds(300));

			await Task.Delay(1000); // aguarde para evitar: "[ConsultaVendedor]: Consumo redundante detectado."
			// Process each page in parallel
			await Task.WhenAll(
				Enumerable.Range(1, totalPaginas)
					.AsParallel()
					.Select((pagina, i) =>
					{
						return limiter.LimitAsync(async () =>
						{
							var json = await ConsultarListaVendedores(empresa.ApiKey, empresa.ApiSecret, pagina);
							// Each page must carry a cadastro array. A record without a numeric
							// codigo throws when cast to long, and that fails the whole WhenAll.
							var cadastros = (JArray)json["cadastro"];

							foreach (var cadastro in cadastros)
							{
								var vendedor = new Vendedor()
								{
									codigoVendedor = (long)cadastro["codigo"],
									nome = (string)cadastro["nome"],
								};

								if (vendedor != null)
								{
									vendedores.Add(vendedor);
								}
							}
						});
					})
			).ConfigureAwait(false);

			// ToDictionary throws if two records share a seller code; the error is logged and
			// rethrown.
			return vendedores.ToDictionary(x => x.codigoVendedor, x => x);
		}
		catch (Exception ex)
		{
			log.Error(ex, "[Retorna vendedores {0}]: Erro", empresa.Nome);
			throw;
		}
	}

	/// <summary>
	/// Requests 200 sellers per page. Exceptions are not caught here and reach the caller's catch.
	/// </summary>
	private static async Task<JObject?> ConsultarListaVendedores(string apiKey, string apiSecret, int pagina)
	{
		var paramsChamada = new ParametroChamada("ListarVendedores", apiKey, apiSecret);
		paramsChamada.SetParam("pagina", pagina.ToString());
		paramsChamada.SetParam("registros_por_pagina", 200.ToString());
		paramsChamada.SetParam("apenas_importado_api", "N");

		return await APIServices.ConsultaPadrao<JObject>("geral/vendedores/", paramsChamada);
	}
}
