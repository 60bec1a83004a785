/*
 * Stand-in for the Fenvilor ERP's JSON API, which cannot be reached from here. It takes
 * POST <base><area>/<recurso>/ with the body that APIServices sends (call, app_key, app_secret,
 * param: [{...}]) and computes every answer from its data file: each company, under its app_key and
 * app_secret, holds its records under the name of the call that lists them. The call's filters are
 * applied, then the page asked for is cut out with the ERP's paging totals. A page with no records
 * gets the ERP's "no records" fault (SOAP-ENV:Client-5113); an unknown key or secret, HTTP 401.
 */
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace FenvilorApi;

public sealed class ServidorFenvilor : IDisposable
{
    record Chamada(string Recurso, string Lista, Func<JsonNode, Dictionary<string, string>, bool> Filtro);

    static readonly Dictionary<string, Chamada> Chamadas = new()
    {
        ["ListarClientes"] = new("geral/clientes/", "clientes_cadastro", Todos),
        ["ListarProdutos"] = new("geral/produtos/", "produto_servico_cadastro", Todos),
        ["ListarCaractProduto"] = new("geral/prodcaract/", "listaCaracteristicas",
            (r, p) => Texto(r["nCodProd"]) == p.GetValueOrDefault("nCodProd")),
        ["ListarVendedores"] = new("geral/vendedores/", "cadastro", Todos),
        ["ListarPedidos"] = new("produtos/pedido/", "pedido_venda_produto", Todos),
        ["ListarNF"] = new("produtos/nfconsultar/", "nfCadastro",
            (r, p) => (!p.TryGetValue("opPedido", out var op) || Texto(r["opPedido"]) == op)
                && (p.GetValueOrDefault("apenas_importado_api") != "S" || Texto(r["importadoApi"]) == "S")
                && NoPeriodo(r["ide"]?["dEmi"], p.GetValueOrDefault("dEmiInicial"), p.GetValueOrDefault("dEmiFinal"))),
        ["ListarNFSEs"] = new("servicos/nfse/", "nfseEncontradas",
            (r, p) => NoPeriodo(r["Emissao"]?["cDataEmissao"], p.GetValueOrDefault("dEmiInicial"), p.GetValueOrDefault("dEmiFinal"))),
        ["ListarOS"] = new("servicos/os/", "osCadastro",
            (r, p) => (p.GetValueOrDefault("filtrar_por_status") != "C" || Texto(r["InfoCadastro"]?["cCancelada"]) == "S")
                && NoPeriodo(r["Cabecalho"]?["dDtPrevisao"], p.GetValueOrDefault("filtrar_por_data_de"), null)),
        ["ListarEtapasFaturamento"] = new("produtos/etapafat/", "cadastros", Todos),
    };

    readonly HttpListener _listener = new();
    readonly JsonArray _empresas;

    public string Endereco { get; }

    public ServidorFenvilor(int porta, string caminhoDados)
    {
        _empresas = JsonNode.Parse(File.ReadAllText(caminhoDados))!["empresas"]!.AsArray();
        Endereco = $"http://127.0.0.1:{porta}/api/v1/";
        _listener.Prefixes.Add($"http://127.0.0.1:{porta}/");
        _listener.Start();
        _ = Task.Run(AtenderAsync);
    }

    async Task AtenderAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext contexto;
            try
            {
                contexto = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }
            _ = Task.Run(() => Responder(contexto));
        }
    }

    void Responder(HttpListenerContext contexto)
    {
        int status;
        string corpo;
        try
        {
            using var leitor = new StreamReader(contexto.Request.InputStream, Encoding.UTF8);
            (status, corpo) = Processar(contexto.Request.HttpMethod, contexto.Request.Url!.AbsolutePath, leitor.ReadToEnd());
        }
        catch (Exception ex)
        {
            (status, corpo) = (400, $"{{\"faultstring\": \"{ex.Message}\"}}");
        }

        var bytes = Encoding.UTF8.GetBytes(corpo);
        contexto.Response.StatusCode = status;
        contexto.Response.ContentType = "application/json; charset=utf-8";
        contexto.Response.OutputStream.Write(bytes);
        contexto.Response.Close();
    }

    (int, string) Processar(string metodo, string caminho, string corpo)
    {
        if (metodo != "POST")
            return (405, Falha("SOAP-ENV:Client-405", "Use POST."));

        var requisicao = JsonNode.Parse(corpo)!;
        var call = Texto(requisicao["call"]);
        var empresa = _empresas.FirstOrDefault(e =>
            Texto(e!["app_key"]) == Texto(requisicao["app_key"]) && Texto(e!["app_secret"]) == Texto(requisicao["app_secret"]));
        if (empresa == null)
            return (401, Falha("SOAP-ENV:Client-101", "Chave de acesso inválida."));

        if (!Chamadas.TryGetValue(call, out var chamada) || !caminho.EndsWith("/" + chamada.Recurso))
            return (404, Falha("SOAP-ENV:Client-404", $"Método {call} não existe em {caminho}."));

        var param = requisicao["param"]?[0]?.AsObject().ToDictionary(x => x.Key, x => Texto(x.Value))
            ?? new Dictionary<string, string>();
        var registros = (empresa[call]?.AsArray() ?? []).Where(r => chamada.Filtro(r!, param)).ToList();

        // ListarNFSEs e ListarCaractProduto paginam com nPagina/nRegPorPagina; as demais com pagina/registros_por_pagina
        var estiloN = param.ContainsKey("nPagina");
        var pagina = int.Parse(param.GetValueOrDefault(estiloN ? "nPagina" : "pagina") ?? "1");
        var porPagina = int.Parse(param.GetValueOrDefault(estiloN ? "nRegPorPagina" : "registros_por_pagina") ?? "50");
        var daPagina = registros.Skip((pagina - 1) * porPagina).Take(porPagina).Select(r => r!.DeepClone()).ToArray();
        if (daPagina.Length == 0)
            return (500, Falha("SOAP-ENV:Client-5113", $"Não existem registros para a página [{pagina}]!"));

        var totalPaginas = (registros.Count + porPagina - 1) / porPagina;
        var resposta = estiloN
            ? new JsonObject { ["nPagina"] = pagina, ["nTotPaginas"] = totalPaginas, ["nRegistros"] = daPagina.Length, ["nTotRegistros"] = registros.Count }
            : new JsonObject { ["pagina"] = pagina, ["total_de_paginas"] = totalPaginas, ["registros"] = daPagina.Length, ["total_de_registros"] = registros.Count };
        resposta[chamada.Lista] = new JsonArray(daPagina);
        return (200, resposta.ToJsonString());
    }

    static bool Todos(JsonNode registro, Dictionary<string, string> param) => true;

    static string Texto(JsonNode? valor) => valor?.ToString() ?? "";

    static bool NoPeriodo(JsonNode? data, string? inicio, string? fim)
    {
        var dia = Data(Texto(data));
        return (inicio == null || dia >= Data(inicio)) && (fim == null || dia <= Data(fim));
    }

    static DateTime Data(string texto) => DateTime.ParseExact(texto, "dd/MM/yyyy", CultureInfo.InvariantCulture);

    static string Falha(string codigo, string mensagem) =>
        new JsonObject { ["faultstring"] = $"ERROR: {mensagem}", ["faultcode"] = codigo }.ToJsonString();

    public void Dispose() => _listener.Close();
}
