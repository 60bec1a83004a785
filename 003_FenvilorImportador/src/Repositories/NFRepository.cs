/*
 * Fetches every page of product invoices of one note type for one empresa, one page at a time, and
 * returns the raw JSON tokens from each page's "nfCadastro" array. A first request for page 1
 * supplies the totals. The loop then starts again at page 1, and before each request it awaits one
 * shared TimerRequisicao. The empresa's optional date range and the note type decide the filters
 * sent with every request. Errors are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using FenvilorImportador.Models;
using FenvilorImportador.Services;
using Fenvilor.Core;
using Cyreren.Helpers;
using Salescope.Helpers;
using System.Linq;
using System.Threading.Tasks;
using Serilog;

namespace FenvilorImportador.Repositories
{
    public static class NFRepository
    {
        public static async Task<List<JToken>> GetAllAsync(Fenvilor.Core.Empresa empresa, eTipoNota tipoNota, ILogger log)
        {

            try
            {
                log.Debug("[Retorna NFs de {0} de {1}]: Iniciando...", tipoNota, empresa.Nome);

                (int totalRegistros, int totalPaginas) = await CarregarInfoResultadoPaginacao(empresa, tipoNota, log);
                // The tuple order here is (registros, paginas), the order
                // CarregarInfoResultadoPaginacao returns.
                if (totalRegistros == 0) return new List<JToken>();

                var notas = new List<JToken>();
                // One timer instance is awaited before each page request, so the pages go out in
                // sequence with its pacing.
                var timerRequisicao = new TimerRequisicao(4, 100);
                for (int pagina = 1; pagina <= totalPaginas; pagina++)
                {

                    await timerRequisicao.Esperar();

                    // If a page has no "nfCadastro" field, the cast gives null and the coalesce
                    // turns it into an empty array, so that page adds nothing.
                    JArray notasDaEmpresa = (JArray)(await CarregarListaNF(empresa.ApiKey, empresa.ApiSecret, pagina, tipoNota, log, empresa.DataInicial, empresa.DataFinal))["nfCadastro"] ?? new JArray();
                    notas.AddRange(
                        notasDaEmpresa.Where(nota => nota != null));

                    log.Debug("[Retorna NFs de {0} de {1}]: Página {2} de {3} importada", tipoNota, empresa.Nome, pagina, totalPaginas);
                }

                log.Debug("[Retorna NFs de {0} de {1}]: Finalizado", tipoNota, empresa.Nome);
                return notas;
            }
            catch (Exception ex)
            {
                log.Error(ex, "[Retorna NFs {0}]: Erro", empresa.Nome);
                throw;
            }
        }
        private static async Task<JObject> CarregarListaNF(string apiKey, string apiSecret, int pagina, eTipoNota tipoNota, ILogger log, DateTime? dataInicial, DateTime? dataFinal)
        {
            try
            {
                ParametroChamada parametros = new ParametroChamada("ListarNF", apiKey, apiSecret);
                parametros.SetParam("pagina", pagina.ToString());
                parametros.SetParam("registros_por_pagina", 200.ToString());
                // Only the NotaImportada type asks for API-imported notes; every other type sends
                // "N".
                parametros.SetParam("apenas_importado_api", tipoNota == eTipoNota.NotaImportada ? "S" : "N");
                if (dataInicial != null)
                    parametros.SetParam("dEmiInicial", dataInicial.Value.ToString("dd/MM/yyyy"));
                if (dataFinal != null)
                    parametros.SetParam("dEmiFinal", dataFinal.Value.ToString("dd/MM/yyyy"));
                // For other types, the enum's integer value goes out as the opPedido filter.
                if (tipoNota != eTipoNota.NotaImportada)
                    parametros.SetParam("opPedido", ((int)tipoNota).ToString());
                parametros.SetParam("cDetalhesPedido", "S");
                parametros.SetParam("ordenar_por", "CODIGO");

                return await APIServices.ConsultaPadrao<JObject>("produtos/nfconsultar/", parametros);
            }
            catch (Exception ex)
            {
                log.Error(ex, "[CarregarListaNF]: Erro");
                throw;
            }

        }
        private static async Task<(int, int)> CarregarInfoResultadoPaginacao(Fenvilor.Core.Empresa empresa, eTipoNota tipoNota, ILogger log)
        {

            JObject resultado = await CarregarListaNF(empresa.ApiKey, empresa.ApiSecret, 1, tipoNota, log, empresa.DataInicial, empresa.DataFinal);
            if (resultado == null)
                return (0, 0);

            // These casts have no default, so a response missing either total throws, and
            // GetAllAsync logs and rethrows it.
            int totalPaginas = (int)resultado["total_de_paginas"];
            int totalRegistros = (int)resultado["total_de_registros"];

            // Zero records yields (0, 0) whatever page count came back.
            if (totalRegistros == 0)
                return (0, 0);

            return (totalRegistros, totalPaginas);

        }
    }
}
