/*
 * Fetches every page of service invoices for one empresa, one page at a time, and returns the raw
 * JSON tokens found in each page's "nfseEncontradas" array. GetTotais makes a first request for
 * page 1 to read the record and page counts. The loop then requests every page, page 1 again
 * included, awaiting one shared TimerRequisicao before each. The empresa's optional start and end
 * dates go out as filters on every request. Any exception is logged and rethrown.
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
    public static class NFServicoRepository
    {
        public static async Task<List<JToken>> GetAllAsync(Fenvilor.Core.Empresa empresa, ILogger log)
        {

            try
            {
                log.Debug("[Retorna NFs de serviço de {0}]: Iniciando...", empresa.Nome);

                (int totalRegistros, int totalPaginas) = await GetTotais(empresa);
                if (totalRegistros == 0) return new List<JToken>();

                var notas = new List<JToken>();
                var timerRequisicao = new TimerRequisicao(4, 100);
                for (int pagina = 1; pagina <= totalPaginas; pagina++)
                {

                    await timerRequisicao.Esperar();
                    // A page missing "nfseEncontradas" casts to null and becomes an empty array,
                    // so it adds nothing.
                    JArray notasDaEmpresa = (JArray)(await CarregarListaNFSe(empresa.ApiKey, empresa.ApiSecret, pagina, empresa.DataInicial, empresa.DataFinal))["nfseEncontradas"] ?? new JArray();
                    notas.AddRange(
                        notasDaEmpresa.Where(nota => nota != null));

                    log.Debug("[Retorna NFs de serviço de {0}]: Página {1} de {2} baixada", empresa.Nome, pagina, totalPaginas);
                }

                log.Debug("[Retorna NFs de serviço de {0}]: {1} notas baixadas", empresa.Nome, notas.Count);

                return notas;
            }
            catch (Exception ex)
            {
                log.Error(ex, "[Retorna NFs {0}]: Erro", empresa.Nome);
                throw;
            }
        }
        private static async Task<(int, int)> GetTotais(Fenvilor.Core.Empresa empresa)
        {

            JObject resultado = await CarregarListaNFSe(empresa.ApiKey, empresa.ApiSecret, 1, empresa.DataInicial, empresa.DataFinal);
            if (resultado == null)
                return (0, 0);

            // This endpoint names its totals nTotPaginas and nTotRegistros. A missing field makes
            // the cast throw instead of defaulting.
            int totalPaginas = (int)resultado["nTotPaginas"];
            int totalRegistros = (int)resultado["nTotRegistros"];
            return (totalRegistros, totalPaginas);

        }
        private static async Task<JObject> CarregarListaNFSe(string apiKey, string apiSecret, int pagina, DateTime? dataInicial, DateTime? dataFinal)
        {
            ParametroChamada parametros = new ParametroChamada("ListarNFSEs", apiKey, apiSecret);
            // Paging parameters here are nPagina and nRegPorPagina, not the pagina names used by
            // the product endpoints, with 200 records per page.
            parametros.SetParam("nPagina", pagina.ToString());
            parametros.SetParam("nRegPorPagina", 200.ToString());
            if (dataInicial != null)
                parametros.SetParam("dEmiInicial", dataInicial.Value.ToString("dd/MM/yyyy"));
            if (dataFinal != null)
                parametros.SetParam("dEmiFinal", dataFinal.Value.ToString("dd/MM/yyyy"));

            return await APIServices.ConsultaPadrao<JObject>("servicos/nfse/", parametros);
        }
    }
}
