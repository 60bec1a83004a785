using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Fenvilor.Core;
using FenvilorApi;
using Xunit;

namespace Fenvilor.Tests;

/// <summary>
/// Runs the built Importador as its users do, with config-importador.json beside
/// FenvilorImportador.dll (this test's output folder, where Preferencias also saves). The tests of
/// this class share that file, so they run one after another.
/// </summary>
public class ImportadorTests
{
    static readonly string Pasta = AppContext.BaseDirectory;
    static readonly string Configuracao = Path.Combine(Pasta, "config-importador.json");
    static readonly string Exemplo = Path.Combine(Pasta, "exemplo", "config-importador.json");

    /// <summary>
    /// The ERP stand-in on a free port of this machine, answering from the given data file.
    /// </summary>
    internal static ServidorFenvilor IniciarApi(string dados)
    {
        var ouvinte = new TcpListener(IPAddress.Loopback, 0);
        ouvinte.Start();
        var porta = ((IPEndPoint)ouvinte.LocalEndpoint).Port;
        ouvinte.Stop();
        return new ServidorFenvilor(porta, dados);
    }

    static (string Saida, string PastaDeTrabalho) Executar(string? apiUrl = null)
    {
        // A fresh folder per run, so a relative output path lands inside it and no run sees
        // another's CSV.
        var pastaDeTrabalho = Directory.CreateTempSubdirectory("fenvilor-").FullName;
        var inicio = new ProcessStartInfo("dotnet", [Path.Combine(Pasta, "FenvilorImportador.dll")])
        {
            WorkingDirectory = pastaDeTrabalho,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // Environment starts as a copy of this process's variables, so without apiUrl the child
        // gets whatever FENVILOR_API_URL this process holds.
        if (apiUrl != null)
            inicio.Environment["FENVILOR_API_URL"] = apiUrl;

        using var processo = Process.Start(inicio)!;
        // stderr is drained asynchronously while stdout is read to the end; reading both in turn
        // could block for good once the child fills the stderr pipe.
        var erros = processo.StandardError.ReadToEndAsync();
        var saida = processo.StandardOutput.ReadToEnd();
        // A run not ended within three minutes fails the test.
        Assert.True(processo.WaitForExit(TimeSpan.FromMinutes(3)), "o Importador não terminou");
        Assert.Equal("", erros.Result);
        return (saida, pastaDeTrabalho);
    }

    [Fact]
    public void SemConfiguracao_GravaUmaPadraoEListaAsPendencias()
    {
        // With no file, the importer is expected to write a default configuration and list what is
        // missing.
        File.Delete(Configuracao);

        var (saida, _) = Executar();

        Assert.StartsWith("Integrador Fenvilor Salescope, versão ", saida);
        Assert.Contains("Não foi encontrado parâmetro de empresas", saida);
        Assert.Contains("- Não foi encontrado o parâmetro [output]", saida);
        Assert.True(File.Exists(Configuracao));
        // Reads back the file the importer just wrote: no companies, and sale invoices on by
        // default.
        var padrao = Preferencias.GetPreferencias();
        Assert.Empty(padrao.Empresas);
        Assert.True(padrao.Parametros.UtilizaNFVenda);
    }

    [Fact]
    public void ConfiguracaoIncompleta_ListaCadaPendenciaENaoGeraCsv()
    {
        new Preferencias
        {
            // A key without a secret and characteristic slot 1 holding null, with no output path;
            // each must be reported on its own line.
            Empresas = [new Empresa { Nome = "Gama Ferragens", ApiKey = "3333333333", Caracteristicas = { [1] = null! } }],
        }.Salvar();

        var (saida, pastaDeTrabalho) = Executar();

        Assert.Contains("- Existe problemas com as chaves api-key e api-secret, para a empresa Gama Ferragens.", saida);
        Assert.Contains("- Existem características não preenchidas", saida);
        Assert.Contains("- Não foi encontrado o parâmetro [output]", saida);
        Assert.DoesNotContain("Importação finalizada", saida);
        // No CSV anywhere under the working folder shows the run stopped before exporting.
        Assert.Empty(Directory.GetFiles(pastaDeTrabalho, "*.csv", SearchOption.AllDirectories));
    }

    [Fact]
    public void Exportacao_GravaAsVendasDasDuasEmpresasNoCsv()
    {
        using var api = IniciarApi(Path.Combine(Pasta, "dados.json"));
        // Overwrites any configuration left by an earlier test; the sample holds the output path
        // "saida/vendas-salescope.csv" that the last test rewrites.
        File.Copy(Exemplo, Configuracao, overwrite: true);

        var (saida, pastaDeTrabalho) = Executar(api.Endereco);

        Assert.Contains("%", saida);
        Assert.Contains("Importação finalizada com sucesso", saida);
        // Read as Latin-1, the encoding the CSV is expected in.
        var linhas = File.ReadAllLines(Path.Combine(pastaDeTrabalho, "saida", "vendas-salescope.csv"), Encoding.Latin1);
        Assert.StartsWith("NF;Filial;Estado;Cidade;Região;", linhas[0]);
        string N(decimal valor) => string.Format("{0:N}", valor);
        // In this sale row 105 is the value, 45 the profit and 1 the quantity.
        Assert.Contains($"1001-1;Alfa Distribuidora;SP;São Paulo;Venda;;00011 - Paga Na Venda - Simples;;Faturado;Brasa;Eletroportáteis;;;Cafeteira Elétrica;Mercado Central;05;03;2026;{N(105)};{N(45)};1;12345678;0001;Rua Augusta, Consolação, 1500;01304-001;11 3255-1000;compras@mercadocentral.com.br;;PRD-001;Faturado", linhas);
        Assert.Contains(linhas, l => l.StartsWith("1002-1;Alfa Distribuidora;RJ;Rio de Janeiro;Remessa;"));
        Assert.Contains(linhas, l => l.StartsWith("1003;Alfa Distribuidora;SP;São Paulo;Nota Importada;"));
        Assert.Contains(linhas, l => l.StartsWith($"PE000102;Alfa Distribuidora;RJ;Rio de Janeiro;Pedido em Aberto;;Bruno Lima;") && l.EndsWith($";10;03;2026;{N(240)};{N(240)};3;98765432;0001;Av. Brasil, Centro, 200;20040-002;21 2233-4455;contato@lojanorte.com.br;;PRD-002;Separação"));
        Assert.Contains(linhas, l => l.StartsWith($"2001-1;Beta Assistência Técnica;MG;Belo Horizonte;Venda;;00030 - Boleto em 2 parcelas - Compostos;") && l.Contains($";{N(50)};{N(30)};2;"));
        Assert.Contains(linhas, l => l.StartsWith("PE000501;Beta Assistência Técnica;"));
        Assert.Contains(linhas, l => l.StartsWith($"OS000072;Beta Assistência Técnica;MG;Belo Horizonte;OS por Recibo;;Carla Dias;") && l.Contains($";{N(240)};{N(240)};2;"));
        Assert.Contains(linhas, l => l.StartsWith($"801;Beta Assistência Técnica;MG;Belo Horizonte;OS Faturada;;Carla Dias;") && l.EndsWith(";Faturar"));
        // One header plus the eight data rows asserted above, so any extra row fails.
        Assert.Equal(9, linhas.Length);
    }

    [Fact]
    public void SaidaSemPasta_GravaOCsvNaPastaDeTrabalho()
    {
        using var api = IniciarApi(Path.Combine(Pasta, "dados.json"));
        // A bare file name with no folder is expected to be written straight into the working
        // folder.
        File.WriteAllText(Configuracao, File.ReadAllText(Exemplo).Replace("saida/vendas-salescope.csv", "vendas-salescope.csv"));

        var (saida, pastaDeTrabalho) = Executar(api.Endereco);

        Assert.Contains("Importação finalizada com sucesso", saida);
        Assert.Equal(9, File.ReadAllLines(Path.Combine(pastaDeTrabalho, "vendas-salescope.csv")).Length);
    }
}
