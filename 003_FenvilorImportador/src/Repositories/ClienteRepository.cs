/*
 * Downloads every client record of one company from the remote API page by page and returns them
 * keyed by client code. GetAllAsync first calls the local BaixarPrimeiraPagina to get the record
 * and page totals. It then loops over every page, awaiting a TimerRequisicao before each
 * ConsultarListaClientes request and mapping each JSON entry to a Cliente. Pages with no response
 * or no "clientes_cadastro" array are skipped, and any other failure is logged and rethrown.
 */
using Newtonsoft.Json.Linq;
using Fenvilor.Core;
using FenvilorImportador.Models;
using FenvilorImportador.Services;
using Salescope.Helpers;
using Serilog;

namespace FenvilorImportador.Repositories;

public static class ClienteRepository
{
    public static async Task<Dictionary<string, Cliente>> GetAllAsync(
        Preferencias preferencias,
        Empresa empresa,
        ILogger log
    )
    {
        try
        {
            log.Debug("[Retorna clientes {0}]: Iniciando...", empresa.Nome);

            // The page count is read from the response, not computed from the 200-per-page size.
            // This call only reads the totals, so the loop below requests page 1 again.
            var (totalRegistros, paginas) = await BaixarPrimeiraPagina();
            // Zero records, including a null first response, returns an empty dictionary without
            // entering the loop.
            if (totalRegistros == 0) return [];

            var clientes = new List<Cliente>();
            // One timer is shared by all pages, and awaiting it before each request paces the
            // calls.
            var timerRequisicao = new TimerRequisicao(4, 100);

            for (var pagina = 1; pagina <= paginas; pagina++)
            {
                log.Debug(
                    "[Retorna clientes {0}]: Baixando página {1} de {2}",
                    empresa.Nome,
                    pagina,
                    paginas
                );

                await timerRequisicao.Esperar();
                try
                {
                    var result = await ConsultarListaClientes(
                        empresa.ApiKey,
                        empresa.ApiSecret,
                        pagina
                    );
                    if (result is null)
                        continue;

                    // A page without this array adds nothing, but the loop goes on to the next
                    // page.
                    var clientesCadastro = (JArray?)result["clientes_cadastro"];
                    if (clientesCadastro is null)
                        continue;

                    // A missing text field casts to null rather than failing, except exterior,
                    // whose ToUpper call needs a value. exterior is true for "S" or "s" and false
                    // for any other text.
                    clientes.AddRange(
                        clientesCadastro.Select(cliente => new Cliente
                        {
                            codigoCliente = (string)cliente["codigo_cliente_fenvilor"]!,
                            cnpjCpf = (string)cliente["cnpj_cpf"]!,
                            nomeFantasia = (string)cliente["nome_fantasia"]!,
                            endereco = (string)cliente["endereco"]!,
                            numero = (string)cliente["endereco_numero"]!,
                            bairro = (string)cliente["bairro"]!,
                            cidade = (string)cliente["cidade"]!,
                            estado = (string)cliente["estado"]!,
                            cep = (string)cliente["cep"]!,
                            ddd1 = (string?)cliente["telefone1_ddd"],
                            telefone1 = (string?)cliente["telefone1_numero"],
                            ddd2 = (string?)cliente["telefone2_ddd"],
                            telefone2 = (string?)cliente["telefone2_numero"],
                            ddd3 = (string?)cliente["telefone3_ddd"],
                            telefone3 = (string?)cliente["telefone3_numero"],
                            ddd4 = (string?)cliente["telefone4_ddd"],
                            telefone4 = (string?)cliente["telefone4_numero"],
                            ddd5 = (string?)cliente["telefone5_ddd"],
                            telefone5 = (string?)cliente["telefone5_numero"],
                            email = (string)cliente["email"]!,
                            exterior = ((string)cliente["exterior"]!).ToUpper() == "S",
                        })
                    );
                    log.Debug(
                        "[Retorna clientes {0}]: Página {1} de {2} baixada",
                        empresa.Nome,
                        pagina,
                        paginas
                    );
                }
                catch (Exception ex)
                {
                    log.Error(
                        ex,
                        "[Retorna clientes {0}]: Erro na página {1}",
                        empresa.Nome,
                        pagina
                    );
                    // Rethrowing here means the outer catch logs the same error a second time,
                    // without the page number.
                    throw;
                }
            }
            log.Debug(
                "[Retorna clientes {0}]: Finalizado. {1} cliente(s) encontrado(s)",
                empresa.Nome,
                clientes.Count
            );
            // ToDictionary throws if two clients share a code or a code is null, so one duplicate
            // fails the whole call after every page has been downloaded.
            return clientes.ToDictionary(x => x.codigoCliente, x => x);
        }
        catch (Exception ex)
        {
            log.Error(ex, "[Retorna clientes {0}]: Erro", empresa.Nome);
            throw;
        }

        // Reads total_de_registros and total_de_paginas from page 1. A null response reports (0,
        // 0), and a response missing either field fails the int cast.
        async Task<(int, int)> BaixarPrimeiraPagina()
        {
            var result = await ConsultarListaClientes(empresa.ApiKey, empresa.ApiSecret, 1);
            if (result is null)
                return (0, 0);

            var totalPaginas = (int)result["total_de_paginas"]!;
            return ((int)result["total_de_registros"]!, totalPaginas);
        }
    }

    /// <summary>
    /// Builds a ListarClientes call for one page of 200 records with apenas_importado_api set to
    /// "N" and sends it to geral/clientes/. The result may be null.
    /// </summary>
    private static async Task<JObject?> ConsultarListaClientes(
        string apiKey,
        string apiSecret,
        int pagina
    )
    {
        var param = new ParametroChamada("ListarClientes", apiKey, apiSecret);
        param.SetParam("pagina", pagina.ToString());
        param.SetParam("registros_por_pagina", 200.ToString());
        param.SetParam("apenas_importado_api", "N");
        return await APIServices.ConsultaPadrao<JObject>("geral/clientes/", param);
    }
}
