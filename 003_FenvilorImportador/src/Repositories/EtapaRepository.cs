/*
 * Downloads every page of billing stages for one empresa and returns the stage records that have
 * at least one stage. A first request for page 1 gives the page and record counts. With no records
 * an empty list comes back. Otherwise all pages, page 1 included again, are requested through one
 * shared TaskLimiter, and their results are gathered in a ConcurrentBag, so the returned order
 * need not follow page order. Any exception is logged and rethrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using FenvilorImportador.DTO;
using FenvilorImportador.Models;
using FenvilorImportador.Services;
using Cyreren.Helpers;
using Serilog;

namespace FenvilorImportador.Repositories
{
    public static class EtapaRepository
    {
        public static async Task<List<EtapaCadastroDTO>> GetAllAsync(Fenvilor.Core.Empresa empresa, ILogger log)
        {
            try
            {
                log.Debug("[Retorna etapas {0}]: Iniciando...", empresa.Nome);
                ConcurrentBag<EtapaCadastroDTO> etapas = new ConcurrentBag<EtapaCadastroDTO>();

                (int totalPaginas, int totalRegistros) = await CarregarInfoResultadoPaginacao(empresa);
                // The page count comes from the same first response, where a missing total field
                // reads as 0.
                if (totalRegistros == 0) return new List<EtapaCadastroDTO>();
                await Task.Delay(1000);
                // A single limiter instance is shared by every page task, so all page requests
                // pass through it.
                var limiter = new TaskLimiter(1, TimeSpan.FromMilliseconds(300));
                // The select turns each page number into a task, and WhenAll waits for all of
                // them; a failing page faults the whole call.
                await Task.WhenAll(Enumerable
                        .Range(1, totalPaginas)
                        .AsParallel()
                        .Select(async (pagina, i) =>
                        {
                            await limiter.LimitAsync(async () =>
                            {
                                JObject resultado = await ConsultarListaEtapas(empresa.ApiKey, empresa.ApiSecret, pagina);

                                JToken cadastros = resultado["cadastros"];
                                // A page without a "cadastros" field adds nothing.
                                if (cadastros == null)
                                    return;

                                // The Newtonsoft token is turned back into text so
                                // System.Text.Json can build the DTO array.
                                var etapasEmpresa = System.Text.Json.JsonSerializer.Deserialize<EtapaCadastroDTO[]>(cadastros.ToString());

                                if (etapasEmpresa == null)
                                    return;

                                foreach (var item in etapasEmpresa)
                                {
                                    // Records whose etapas list is empty are dropped.
                                    if (item.etapas.Count > 0)
                                        etapas.Add(item);
                                }

                            });
                        })).ConfigureAwait(false);
                return etapas.ToList();
            }
            catch (Exception ex)
            {
                log.Error(ex, "[Retorna vendedores {0}]: Erro", empresa.Nome);
                throw;
            }
        }
        private static async Task<JObject> ConsultarListaEtapas(string apiKey, string apiSecret, int pagina)
        {

            ParametroChamada parametros = new ParametroChamada("ListarEtapasFaturamento", apiKey, apiSecret);
            parametros.SetParam("pagina", pagina.ToString());
            // Page size is fixed at 200 here, and the counting call uses the same helper, so the
            // totals match the pages fetched later.
            parametros.SetParam("registros_por_pagina", 200.ToString());

            return await APIServices.ConsultaPadrao<JObject>("produtos/etapafat/", parametros);
        }
        private static async Task<(int, int)> CarregarInfoResultadoPaginacao(Fenvilor.Core.Empresa empresa)
        {

            JObject resultado = await ConsultarListaEtapas(empresa.ApiKey, empresa.ApiSecret, 1);
            if (resultado == null)
                return (0, 0);

            // The null-coalescing default makes a missing field count as 0 instead of failing the
            // cast.
            int totalPaginas = (int)(resultado["total_de_paginas"] ?? 0);
            int totalRegistros = (int)(resultado["total_de_registros"] ?? 0);

            return (totalPaginas, totalRegistros);

        }
    }
}
