/*
 * Builds OrdemServico objects for one empresa from the service order list, leaving out cancelled
 * orders. All requests filter from the empresa's start date and wait on one shared TimerRequisicao
 * first. Page 1 is fetched once for the totals. Next, every page of the cancelled list is read to
 * collect normalized order codes. Last, each page of the main list is walked, and each order not
 * in that cancelled set is mapped from its header, e-mail, additional info, registration info and
 * service items. Errors are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using FenvilorImportador.Helpers;
using FenvilorImportador.Models;
using FenvilorImportador.Services;
using Cyreren.Helpers;
using Salescope.Helpers;
using Serilog;
using Serilog.Core;

namespace FenvilorImportador.Repositories
{
    public static class OrdemServicoRepository
    {
        public static async Task<List<OrdemServico>> GetAllAsync(Fenvilor.Core.Preferencias preferencias, Fenvilor.Core.Empresa empresa, Logger log)
        {
            try
            {
                log.Debug("[Retorna ordens de serviço {0}]: Iniciando...", empresa.Nome);
                var ordensServico = new List<OrdemServico>();
                var timerRequisicao = new TimerRequisicao(4, 100);
                // An unset start date falls back to DateTime.MinValue, which formats as
                // "01/01/0001", so the filter then reaches back to the earliest possible date.
                var dataInicial = empresa.DataInicial ?? DateTime.MinValue;

                await timerRequisicao.Esperar();
                // This first response only supplies the totals; if it is null, an empty list
                // returns before any cancelled page is requested.
                JObject resultado = await ConsultarListaOrdemServico(empresa.ApiKey, empresa.ApiSecret, 1, dataInicial);
                if (resultado == null)
                    return new List<OrdemServico>();

                // Every page of the cancelled list, with codes stripped of leading zeros like codigoOS
                var canceladasCodigos = new List<string>();
                // The bound starts at 1 so the first cancelled page is always requested. Each
                // response then resets it: if the first says 3 pages, pages 2 and 3 follow.
                for (int pagina = 1, totalPaginasCanceladas = 1; pagina <= totalPaginasCanceladas; pagina++)
                {
                    await timerRequisicao.Esperar();
                    JObject resultadoCanceladas = await ConsultarListaOrdemServicoCanceladas(empresa.ApiKey, empresa.ApiSecret, pagina, dataInicial);
                    // A null page stops collecting and keeps the codes gathered so far.
                    if (resultadoCanceladas == null)
                        break;
                    totalPaginasCanceladas = (int)resultadoCanceladas["total_de_paginas"];
                    canceladasCodigos.AddRange(resultadoCanceladas["osCadastro"].Select(x => ((string)x["Cabecalho"]["nCodOS"]).RemoveFirstZeros()));
                }

                int totalPaginas = (int)resultado["total_de_paginas"];

                // Zero records returns an empty list, even after the cancelled codes were fetched.
                if ((int)resultado["total_de_registros"] == 0)
                    return new List<OrdemServico>();

                // The walk starts again at page 1, so that page is requested a second time.
                for (int pagina = 1; pagina <= totalPaginas; pagina++)
                {
                    await timerRequisicao.Esperar();
                    var ordemServicosDaEmpresa = await ConsultarListaOrdemServico(empresa.ApiKey, empresa.ApiSecret, pagina, dataInicial);
                    // A null page response is treated as an empty page and skipped.
                    JArray lista = ordemServicosDaEmpresa != null ? (JArray)ordemServicosDaEmpresa["osCadastro"] : new JArray();
                    foreach (JToken os in lista)
                    {
                        string codigoOS = ((string)os["Cabecalho"]["nCodOS"]).RemoveFirstZeros();
                        // Contains searches the list in order for every order, so the cost grows
                        // with both list sizes.
                        if (canceladasCodigos.Contains(codigoOS))
                            continue;

                        // Header text fields are trimmed, a missing receipt number becomes "", and
                        // the vendedor code stays null when absent.
                        var ordemServico = new OrdemServico
                        {
                            numeroOS = (string)os["Cabecalho"]["cNumOS"],
                            codigoOS = codigoOS,
                            codigoCliente = ((string)os["Cabecalho"]["nCodCli"]).Trim(),
                            codigoVendedor = (long?)os["Cabecalho"]["nCodVend"],
                            etapa = ((string)os["Cabecalho"]["cEtapa"]).Trim(),
                            temRecibo = ((string)os["Email"]["cEnvRecibo"]).Trim(),
                            numRecibo = (string)os["InformacoesAdicionais"]["cNumRecibo"] ?? "",
                            dataServico = Convert.ToDateTime((string)os["Cabecalho"]["dDtPrevisao"], CultureInfo.GetCultureInfo("pt-BR")),
                            cancelado = ((string)os["InfoCadastro"]["cCancelada"]).Trim(),
                            itens = new List<OrdemServicoItem>()
                        };


                        // Each entry in ServicosPrestados becomes one item, with quantity, unit
                        // value, discount and ISS read as decimals.
                        foreach (var item in os["ServicosPrestados"])
                        {
                            ordemServico.itens.Add(new OrdemServicoItem
                            {
                                descricao = (string)item["cDescServ"],
                                quantidade = (decimal)item["nQtde"],
                                valorUnitario = (decimal)item["nValUnit"],
                                valorDesconto = (decimal)item["nValorDesconto"],
                                valorISS = (decimal)item["impostos"]["nValorISS"]
                            });
                        }

                        ordensServico.Add(ordemServico);
                    }

                }

                log.Debug("[Retorna ordens de serviço {0}]: {1} ordens de serviço encontradas", empresa.Nome, ordensServico.Count);
                return ordensServico;
            }
            catch (Exception ex)
            {
                log.Error(ex, "[Retorna ordens de serviço {0}]: Erro", empresa.Nome);
                throw;
            }

        }

        private static async Task<JObject> ConsultarListaOrdemServico(string apiKey, string apiSecret, int pagina, DateTime dataInicial)
        {
            try
            {
                ParametroChamada parametros = new ParametroChamada("ListarOS", apiKey, apiSecret);
                parametros.SetParam("pagina", pagina.ToString());
                parametros.SetParam("registros_por_pagina", 200.ToString());
                parametros.SetParam("apenas_importado_api", "N");
                parametros.SetParam("filtrar_por_data_de", dataInicial.ToString("dd/MM/yyyy"));

                return await APIServices.ConsultaPadrao<JObject>("servicos/os/", parametros);
            }
            catch (Exception ex)
            {
                // The exception is written to the console and rethrown, so GetAllAsync logs the
                // same failure again.
                Console.WriteLine(ex.ToString());
                throw;
            }
        }

        private static async Task<JObject> ConsultarListaOrdemServicoCanceladas(string apiKey, string apiSecret, int pagina, DateTime dataInicial)
        {
            try
            {
                ParametroChamada parametros = new ParametroChamada("ListarOS", apiKey, apiSecret);
                parametros.SetParam("pagina", pagina.ToString());
                parametros.SetParam("registros_por_pagina", 200.ToString());
                parametros.SetParam("apenas_importado_api", "N");
                // This request is the same as ConsultarListaOrdemServico except for the status
                // filter "C".
                parametros.SetParam("filtrar_por_status", "C");
                parametros.SetParam("filtrar_por_data_de", dataInicial.ToString("dd/MM/yyyy"));

                return await APIServices.ConsultaPadrao<JObject>("servicos/os/", parametros);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                throw;
            }
        }
    }
}
