/*
 * Collects returned-item lines from one company's invoice listing, starting at the company's
 * DataInicial. After BaixarPrimeiraPagina reads the totals, each page is requested through
 * CarregarListaNFDevolucao behind a shared TimerRequisicao. Invoices that are cancelled or voided
 * are dropped, and every item line of the rest becomes one Devolucao. Any failure is logged once,
 * without the company name, and rethrown.
 */
using System.Globalization;
using Newtonsoft.Json.Linq;
using Fenvilor.Core;
using FenvilorImportador.Models;
using FenvilorImportador.Services;
using Salescope.Helpers;
using Serilog;

namespace FenvilorImportador.Repositories;

public static class DevolucaoRepository
{
    public static async Task<List<Devolucao>> GetAllAsync(
        Preferencias preferencias,
        Empresa empresa,
        ILogger log
    )
    {
        try
        {
            log.Debug("[Retorna devolucoes {0}]: Iniciando...", empresa.Nome);
            var devolucoes = new List<Devolucao>();
            // Without a start date the filter goes back to DateTime.MinValue, which is sent as
            // "01/01/0001".
            var dataInicial = empresa.DataInicial ?? DateTime.MinValue;
            var (nf, totalPaginas) = await BaixarPrimeiraPagina(dataInicial);

            // Zero records, including a null first response, ends with an empty list before any
            // paging.
            if (nf == 0)
                return [];

            var timerRequisicao = new TimerRequisicao(4, 100);

            for (var pagina = 1; pagina <= totalPaginas; pagina++)
            {
                await timerRequisicao.Esperar();
                var result = await CarregarListaNFDevolucao(
                    empresa.ApiKey,
                    empresa.ApiSecret,
                    pagina,
                    dataInicial
                );
                // A page without the "nfCadastro" array is skipped.
                var nfs = (JArray?)result["nfCadastro"];
                if (nfs is null)
                    continue;

                // An invoice is kept only if its order's cCancelado isn't "S" and both ide.dCan
                // and ide.dInut are exactly empty strings. A null or missing date value fails that
                // comparison, so the invoice is dropped.
                foreach (
                    var nfDevolucao in nfs.Where(devolucao =>
                        devolucao != null
                        && (string)devolucao["pedido"]["cCancelado"] != "S"
                        && (string?)devolucao["ide"]!["dCan"] == ""
                        && (string?)devolucao["ide"]!["dInut"] == ""
                    )
                )
                {
                    // Each entry in "det" yields one Devolucao that carries the invoice's order id
                    // and the origin order id from nIdPedDev. An invoice with three items
                    // therefore adds three records.
                    var dev = ((JArray)nfDevolucao["det"])
                        .Select(nfItensDev =>
                        {
                            // Dots are turned into commas and the text is parsed with pt-BR, whose
                            // decimal separator is the comma. For example, "2.5" becomes "2,5" and
                            // parses as 2.5.
                            var quantidade = decimal.Parse(
                                ((string)nfItensDev["prod"]["qCom"]).Replace(".", ","),
                                CultureInfo.GetCultureInfo("pt-BR")
                            );
                            // custoTotal is the unit cost nCMCUnitario times the quantity, so a
                            // unit cost of 3.2 on 2.5 units gives 8.0. valorTotalItem is taken as
                            // given.
                            return new Devolucao
                            {
                                codigoPedido = (string)nfDevolucao["compl"]["nIdPedido"],
                                codigoPedidoOrigem = (string)nfDevolucao["pedido"]["nIdPedDev"],
                                codigoProduto = (string)nfItensDev["nfProdInt"]["nCodProd"],
                                qtde = quantidade,
                                valorTotalItem = decimal.Parse(
                                    ((string)nfItensDev["prod"]["vTotItem"]).Replace(".", ","),
                                    CultureInfo.GetCultureInfo("pt-BR")
                                ),
                                custoTotal =
                                    decimal.Parse(
                                        ((string)nfItensDev["prod"]["nCMCUnitario"]).Replace(
                                            ".",
                                            ","
                                        ),
                                        CultureInfo.GetCultureInfo("pt-BR")
                                    ) * quantidade,
                            };
                        });
                    // AddRange enumerates the lazy Select at once, so a parse error is raised
                    // here, inside the outer try.
                    devolucoes.AddRange(dev);
                }

                log.Debug(
                    "[Retorna devolucoes {0}]: Página {1} de {2} baixada",
                    empresa.Nome,
                    pagina,
                    totalPaginas
                );
            }
            log.Debug(
                "[Retorna devolucoes {0}]: {1} devolucoes encontradas",
                empresa.Nome,
                devolucoes.Count
            );
            return devolucoes;
        }
        catch (Exception ex)
        {
            log.Error(ex, "[Retorna devolucoes]: Erro");
            throw;
        }

        // Reads the totals from page 1 using the same start date. A null response reports (0, 0).
        async Task<(int, int)> BaixarPrimeiraPagina(DateTime dataInicial)
        {
            var result = await CarregarListaNFDevolucao(
                empresa.ApiKey,
                empresa.ApiSecret,
                1,
                dataInicial
            );
            if (result is null)
                return (0, 0);

            var totalPaginas = (int)result["total_de_paginas"]!;
            return ((int)result["total_de_registros"]!, totalPaginas);
        }
    }

    /// <summary>
    /// Builds a ListarNF call for one page of 200 invoices with opPedido "13", order details
    /// included, sorted by CODIGO and filtered from dataInicial formatted as dd/MM/yyyy.
    /// </summary>
    private static async Task<JObject> CarregarListaNFDevolucao(
        string apiKey,
        string apiSecret,
        int pagina,
        DateTime dataInicial
    )
    {
        var param = new ParametroChamada("ListarNF", apiKey, apiSecret);
        param.SetParam("pagina", pagina.ToString());
        param.SetParam("registros_por_pagina", 200.ToString());
        param.SetParam("apenas_importado_api", "N");
        param.SetParam("opPedido", "13");
        param.SetParam("cDetalhesPedido", "S");
        param.SetParam("ordenar_por", "CODIGO");
        param.SetParam("dEmiInicial", dataInicial.ToString("dd/MM/yyyy"));
        return await APIServices.ConsultaPadrao<JObject>("produtos/nfconsultar/", param);
    }
}
