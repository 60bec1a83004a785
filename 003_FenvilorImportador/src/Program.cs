/*
 * Loads the preferences, validates them and creates an empty CSV, then processes every configured
 * company at the same time. For each company, the ERP data is fetched by concurrent tasks,
 * gathered into one DadosDaEmpresa, turned into note and service record lines and written to the
 * shared output file. Progress is a shared percentage counter that the fetchers update with
 * Interlocked and that is shown on a console progress bar. _preferencias must be loaded before
 * validation or any fetch, because every method reads it. A failure in one company is logged,
 * rethrown and ends the run in Main's catch.
 */
using Newtonsoft.Json.Linq;
using FenvilorImportador.Helpers;
using FenvilorImportador.Models;
using FenvilorImportador.Repositories;
using FenvilorImportador.Services;
using Fenvilor.Core;
using Serilog.Core;
using System.Diagnostics;
using System.Text;

namespace FenvilorImportador;

internal class Program
{
    private static Logger _log = LogFactory.CreateLog();
    private static Preferencias _preferencias;
    private static string _caminhoArquivoCSV;

    private static Progress<double> _progresso = new Progress<double>();
    /// <summary>
    /// Percentage points from 0 to 100 shared by all company tasks, so it is only changed through
    /// Interlocked.Add.
    /// </summary>
    private static int _progressoAtual = 0;
    private static int _incrementoPorTarefa;

    static async Task Main()
    {
        MensagemDeAbertura();
        // Nothing else can run without preferences, so a null result stops the program here,
        // before the try block that logs errors.
        _preferencias = Preferencias.GetPreferencias()
            ?? throw new Exception("Erro ao ler arquivo de preferências");

        // Read before validation, so it may still be empty here; ValidaParametrosAsync reports
        // that case.
        _caminhoArquivoCSV = _preferencias.Parametros.ArquivoSaida;

        var st = Stopwatch.StartNew();
        _log.Information("Importando vendas do Fenvilor ERP...");

        try
        {
            // On invalid settings the pending problems are already printed, and the method returns
            // before any file is created.
            if (!await ValidaParametrosAsync())
                return;

            var gerador = new ArquivoSaidaGenerator(_log);
            // The file is created once, before any company starts, so every company writes into
            // the same empty file.
            gerador.CriaCSVVazio(_caminhoArquivoCSV);

            using var progressBar = new ProgressBar();
            _incrementoPorTarefa = GetIncrementoPorTarefa();

            // The reported value is ignored; the handler divides the shared counter by 100 to give
            // the bar a fraction between 0 and 1.
            _progresso.ProgressChanged += (sender, e) => progressBar.Report(Convert.ToDouble(_progressoAtual) / 100);

            // One task is started per company. WhenAll waits for all of them and then rethrows any
            // failure into the catch below.
            await Task.WhenAll(
                _preferencias.Empresas.AsParallel().Select(
                    async empresa => await GeraArquivoEmpresa(empresa)
                )
            );

            // Integer division truncates, so 119,999 ms becomes 119,999 / 60 = 1,999 and then /
            // 1,000 = 1 minute.
            var elapsedMinutes = st.ElapsedMilliseconds / 60 / 1000;
            _log.Information($"Importação finalizada com sucesso em {elapsedMinutes} minuto{(elapsedMinutes == 1 ? "" : "s")}.");
        }
        catch (Exception ex)
        {
            _log.Error(ex, "Erro ao realizar a importação");
        }
    }

    /// <summary>
    /// Example: 3 companies with both note flags on gives 100 / 3 = 33 points per company and 3
    /// tasks, so 11 points per task. Validation has already rejected a zero company count, which
    /// would divide by zero.
    /// </summary>
    private static int GetIncrementoPorTarefa()
    {
        var incrementoPorEmpresa = 100 / _preferencias.Empresas.Count;
        var tarefas = 1;
        if (_preferencias.Parametros.UtilizaNFVenda)
            tarefas++;

        // The 1 that tarefas starts from is the orders' task, or the NFS-e task alone when only
        // UtilizaNFServico is set.
        if (_preferencias.Parametros.UtilizaNFServico && _preferencias.Parametros.UtilizaNFVenda)
            tarefas++;

        return incrementoPorEmpresa / tarefas;
    }

    /// <summary>
    /// percentualDeIncremento is the fraction of one task's share. With 11 points, 0.5 gives 5.5,
    /// which is truncated to 5, and 0.25 gives 2.75, truncated to 2, so the parts of a share never
    /// add up to more than the share.
    /// </summary>
    private static void IncrementaProgress(IProgress<double> progresso, double percentualDeIncremento = 1)
    {
        var incremento = (int)(GetIncrementoPorTarefa() * percentualDeIncremento);
        Interlocked.Add(ref _progressoAtual, incremento);
        progresso.Report(Convert.ToDouble(_progressoAtual) / 100);
    }

    /// <summary>
    /// All fetches start before any is awaited, so they run concurrently. Orders need sellers and
    /// products, so those two are awaited first, and only then is GetPedidos started.
    /// </summary>
    static async Task GeraArquivoEmpresa(Empresa empresa)
    {
        try
        {
            _log.Debug("[Empresa {0}]: Iniciando importação...", empresa.Nome);

            var etapasTaskRetorno = EtapaFaturamentoService.GetAll(empresa, _log);
            var vendedoresTaskRetorno = VendedorRepository.GetAllAsync(_preferencias, empresa, _log);
            var produtosTaskRetorno = ProdutoRepository.GetAllAsync(_preferencias, empresa, _log);
            var clientesTaskRetorno = ClienteRepository.GetAllAsync(_preferencias, empresa, _log);
            var devolucoesTaskRetorno = DevolucaoRepository.GetAllAsync(_preferencias, empresa, _log);
            var ordensServicoTaskRetorno = GetOrdensDeServico(empresa);
            var notasTaskRetorno = GetNotas(empresa);
            var notasServicoTaskRetorno = GetNotasServico(empresa);

            var vendedoresRetorno = await vendedoresTaskRetorno;
            var produtosRetorno = await produtosTaskRetorno;
            var pedidosRetorno = GetPedidos(empresa, vendedoresRetorno, produtosRetorno);

            // Tasks that were already awaited return their stored result again without a new
            // request. This also holds for the note tuple, which is read three times.
            var dadosDaEmpresa = new DadosDaEmpresa()
            {
                Produtos = await produtosTaskRetorno,
                Clientes = await clientesTaskRetorno,
                Devolucoes = await devolucoesTaskRetorno,
                Pedidos = await pedidosRetorno,
                OrdensDeServico = await ordensServicoTaskRetorno,
                Vendedores = await vendedoresTaskRetorno,
                NotasVenda = (await notasTaskRetorno).NotasVenda,
                NotasRemessa = (await notasTaskRetorno).NotasRemessa,
                NotasImportadas = (await notasTaskRetorno).NotasImportadas,
                NotasServico = await notasServicoTaskRetorno,
                Etapas = await etapasTaskRetorno,
            };

            var gerador = new ArquivoSaidaGenerator(_log);

            // When a flag is off, the matching fetchers have already returned empty collections,
            // and no lines are produced for that kind.
            var registrosNotas = (!_preferencias.Parametros.UtilizaNFVenda)
                ? Array.Empty<string>()
                : gerador.GetRegistrosNota(empresa, _preferencias.Parametros, dadosDaEmpresa);

            var registrosServicos = (!_preferencias.Parametros.UtilizaNFServico)
                ? Array.Empty<string>()
                : gerador.GetRegistrosServicos(empresa, dadosDaEmpresa);

            // Within a company, note lines come before service lines. The order between companies
            // follows which company finishes first.
            var linhasAEscrever = registrosNotas.Concat(registrosServicos);
            ArquivoSaidaGenerator.EscreveNoArquivoDeFormaSegura(_caminhoArquivoCSV, linhasAEscrever);

            _log.Debug("[Empresa {0}]: Importação finalizada", empresa.Nome);
        }
        catch (Exception ex)
        {
            _log.Error(ex, "[Empresa {0}]: Erro", empresa.Nome);
            // Rethrown after logging the company name, so Task.WhenAll in Main sees the failure.
            throw;
        }
    }

    /// <summary>
    /// The three note types are fetched one after another. Their progress weights of 0.5, 0.25 and
    /// 0.25 add up to one task's share.
    /// </summary>
    async static Task<(List<JToken> NotasVenda, List<JToken> NotasRemessa, List<JToken> NotasImportadas)> GetNotas(Empresa empresa)
    {
        if (!_preferencias.Parametros.UtilizaNFVenda)
            return (new List<JToken>(), new List<JToken>(), new List<JToken>());

        var notasVenda = await NFRepository.GetAllAsync(empresa, eTipoNota.Venda, _log);
        IncrementaProgress(_progresso, 0.5d);
        var notasRemessa = await NFRepository.GetAllAsync(empresa, eTipoNota.Remessa, _log);
        IncrementaProgress(_progresso, 0.25d);
        var notasImportadas = await NFRepository.GetAllAsync(empresa, eTipoNota.NotaImportada, _log);
        IncrementaProgress(_progresso, 0.25d);

        return (notasVenda, notasRemessa, notasImportadas);
    }

    static async Task<List<JToken>> GetNotasServico(Empresa empresa)
    {
        if (!_preferencias.Parametros.UtilizaNFServico)
            return new List<JToken>();

        var result = await NFServicoRepository.GetAllAsync(empresa, _log);
        // One full share, counted as a task by GetIncrementoPorTarefa when UtilizaNFServico is
        // set.
        IncrementaProgress(_progresso);
        return result;
    }

    static async Task<Dictionary<string, OrdemServico>> GetOrdensDeServico(Empresa empresa)
    {
        if (!_preferencias.Parametros.UtilizaNFServico)
            return new Dictionary<string, OrdemServico>();

        var oss = await OrdemServicoRepository.GetAllAsync(_preferencias, empresa, _log);
        // ToDictionary throws if two service orders share a codigoOS, and that fails the whole
        // company.
        return oss.ToDictionary(x => x.codigoOS);
    }

    static async Task<Dictionary<string, Pedido>> GetPedidos(Empresa empresa,
        Dictionary<long, Vendedor> vendedores, Dictionary<string, Produto> produtos)
    {
        if (!_preferencias.Parametros.UtilizaNFVenda)
            return new Dictionary<string, Pedido>();

        var entidades = new Entidades()
        {
            Produtos = produtos,
            Vendedores = vendedores,
        };
        var pedidos = await PedidoRepository.GetAllAsync(empresa,
                entidades, _preferencias.Parametros.AbateImpostos, _log);
        // Together with GetNotas, this is the second task counted when UtilizaNFVenda is set.
        IncrementaProgress(_progresso);
        // A duplicate codigoPedido makes ToDictionary throw and fails the company.
        return pedidos.ToDictionary(x => x.codigoPedido);
    }

    private static void MensagemDeAbertura()
    {
        const string AppTitulo = "Integrador Fenvilor Salescope, versão ";
        // The assembly version can be null, in which case the title is printed without a number.
        string versao = typeof(Program).Assembly.GetName().Version?.ToString() ?? "";

        Console.WriteLine(AppTitulo + versao + "\n");
    }

    /// <summary>
    /// Problems are collected instead of returned at the first one, so the user sees every pending
    /// item in one message.
    /// </summary>
    private static async Task<bool> ValidaParametrosAsync()
    {
        var problemas = new StringBuilder();

        if (_preferencias.Empresas.Count <= 0)
            problemas.AppendLine("Arquivo de configuração inválido. Não foi encontrado parâmetro de empresas");
        else
            foreach (var empresa in _preferencias.Empresas)
            {
                // The fallback label keeps the key message readable when a company has no name.
                var nomeEmpresa = !string.IsNullOrWhiteSpace(empresa.Nome) ? empresa.Nome : "Não informado";
                if (string.IsNullOrEmpty(empresa.ApiKey) || string.IsNullOrEmpty(empresa.ApiSecret))
                    problemas.AppendLine($"- Existe problemas com as chaves api-key e api-secret, para a empresa {nomeEmpresa}.");

                // Only a characteristic with a null value counts as unfilled; an empty string
                // passes.
                if (empresa.Caracteristicas != null)
                    if (empresa.Caracteristicas.Any(x => x.Value == null))
                        problemas.AppendLine("- Existem características não preenchidas");
            }



        if (string.IsNullOrEmpty(_preferencias.Parametros.ArquivoSaida))
            problemas.AppendLine("- Não foi encontrado o parâmetro [output]");

        if (problemas.Length > 0)
        {
            Console.WriteLine("Arquivo de configuração inválido. Verifique as pendências abaixo:");
            Console.Write(problemas.ToString());
            return false;
        }

        // The output folder is created here so the later CSV creation does not fail on a missing
        // directory. A plain file name has no folder part and goes to the working folder.
        var pathdir = Path.GetDirectoryName(_preferencias.Parametros.ArquivoSaida);
        if (!string.IsNullOrEmpty(pathdir) && !Directory.Exists(pathdir))
        {
            try
            {
                Directory.CreateDirectory(pathdir);
            }
            catch
            {
                // Any exception from directory creation becomes a console message and a failed
                // validation.
                Console.WriteLine("Não foi possível criar o diretório " + pathdir);
                return false;
            }
        }

        return true;
    }


    #region Métodos

    /// <summary>
    /// Asks for the first page of up to 200 companies and returns only the first entry. An empty
    /// list throws NullReferenceException.
    /// </summary>
    private static async Task<JObject> ConsultarEmpresa(string apiKey, string apiSecret,
        string nomeEmpresa)
    {
        var parametrosDeChamada = new ParametroChamada("ListarEmpresas", apiKey, apiSecret);
        parametrosDeChamada.SetParam("pagina", "1");
        parametrosDeChamada.SetParam("registros_por_pagina", 200.ToString());
        parametrosDeChamada.SetParam("apenas_importado_api", "N");

        var result = await APIServices.ConsultaPadrao<JObject>("geral/empresas/", parametrosDeChamada);

        if (((JArray)result["empresas_cadastro"]!).Count > 0)
        {
            return (JObject)((JArray)result["empresas_cadastro"]!)[0];
        }
        throw new NullReferenceException("Não foi possível carregar os dados da empresa");
    }

    /// <summary>
    /// Any failure prints the exception to the console and returns null, so a caller must check for
    /// null.
    /// </summary>
    private static async Task<JObject> ConsultarStatusOrdemServico(string apiKey, string apiSecret, string codOS)
    {
        try
        {
            var parametroChamada = new ParametroChamada("StatusOS", apiKey, apiSecret);
            parametroChamada.SetParam("nCodOS", codOS);

            return await APIServices.ConsultaPadrao<JObject>("servicos/os/", parametroChamada);
        }
        catch (Exception x)
        {
            Console.WriteLine(x.ToString());
            return null;
        }
    }
    #endregion
}
