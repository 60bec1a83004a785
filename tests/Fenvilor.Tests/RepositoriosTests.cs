using System.Globalization;
using Fenvilor.Core;
using FenvilorApi;
using FenvilorImportador.Models;
using FenvilorImportador.Repositories;
using Newtonsoft.Json.Linq;
using Serilog;
using Xunit;

namespace Fenvilor.Tests;

/// <summary>
/// The repositories as GeraArquivoEmpresa calls them, against the ERP stand-in with this class's own
/// data, on a machine whose culture reads "1.5" and "05/03/2026" otherwise than pt-BR does.
/// </summary>
public class RepositoriosTests : IDisposable
{
    /// <summary>
    /// Slot 1 asks for characteristic 101, the only one the data gives product 2001 ("Cozinha");
    /// slots 2 and 3 stay empty.
    /// </summary>
    static readonly Empresa Delta = new()
    {
        Nome = "Delta", ApiKey = "4444444444", ApiSecret = "delta0secret0000000000000004",
        Caracteristicas = { [1] = new Caracteristica { nCodCaract = 101 } },
    };

    // 201 ordens canceladas, mais que uma página de 200, e uma ativa; códigos com zeros à esquerda
    static object OS(int codigo, string cancelada) => new
    {
        Cabecalho = new { nCodOS = codigo.ToString("D8"), cNumOS = codigo.ToString("D6"), nCodCli = "1001", nCodVend = 501, cEtapa = "50", dDtPrevisao = "05/03/2026" },
        Email = new { cEnvRecibo = "N" },
        InformacoesAdicionais = new { cNumRecibo = "" },
        InfoCadastro = new { cCancelada = cancelada },
        ServicosPrestados = new[] { new { cDescServ = "Manutenção", nQtde = 1, nValUnit = 350, nValorDesconto = 0, impostos = new { nValorISS = 0 } } },
    };

    static readonly JObject Dados = JObject.FromObject(new
    {
        empresas = new[]
        {
            new
            {
                app_key = Delta.ApiKey,
                app_secret = Delta.ApiSecret,
                ListarOS = Enumerable.Range(1, 201).Select(i => OS(i, "S")).Append(OS(9001, "N")),
                ListarPedidos = new[]
                {
                    new
                    {
                        // dInc and dFat are expected as 5 and 6 March 2026.
                        cabecalho = new { codigo_pedido = 3001, numero_pedido = "000101", codigo_cliente = 1001, bloqueado = "N", etapa = "60" },
                        infoCadastro = new { autorizado = "S", cancelado = "N", denegado = "N", faturado = "S", dInc = "05/03/2026", dFat = "06/03/2026" },
                        informacoes_adicionais = new { codVend = 0 },
                        det = new[]
                        {
                            new
                            {
                                produto = new { codigo_produto = 2001, quantidade = 2, valor_unitario = 100, valor_desconto = 0, percentual_desconto = 0, valor_mercadoria = 200, valor_total = 200 },
                                imposto = new { ipi = new { valor_ipi = 0 }, icms_st = new { valor_icms_st = 0 } },
                            },
                        },
                    },
                },
                ListarNF = new[]
                {
                    new
                    {
                        opPedido = 13,
                        ide = new { dEmi = "07/03/2026", dCan = "", dInut = "" },
                        compl = new { nIdPedido = "3010" },
                        pedido = new { nIdPedDev = "3001", cCancelado = "N" },
                        det = new[] { new { nfProdInt = new { nCodProd = "2001" }, prod = new { qCom = 1.5, vTotItem = 52.5, nCMCUnitario = 20 } } },
                    },
                },
                ListarProdutos = new[]
                {
                    new { codigo_produto = 2001, codigo = "PRD-001", descricao = "Cafeteira", unidade = "UN", inativo = "N", marca = "Brasa", peso_liq = 1.8, descricao_familia = "Eletroportáteis" },
                },
                ListarCaractProduto = new[] { new { nCodProd = 2001, nCodCaract = 101, cConteudo = "Cozinha" } },
            },
        },
    });

    readonly ServidorFenvilor _api;

    public RepositoriosTests()
    {
        var arquivo = Path.Combine(Directory.CreateTempSubdirectory("fenvilor-").FullName, "dados.json");
        File.WriteAllText(arquivo, Dados.ToString());
        _api = ImportadorTests.IniciarApi(arquivo);
        // Process-wide, so it also reaches any child process this test process starts later.
        Environment.SetEnvironmentVariable("FENVILOR_API_URL", _api.Endereco);
    }

    public void Dispose() => _api.Dispose();

    [Fact]
    public async Task OrdensDeServico_CanceladasDeTodasAsPaginasFicamDeFora()
    {
        // Under en-US "05/03/2026" would read as 3 May by the culture's own rules, so a result of
        // 5 March shows the date was read as day/month/year.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-US");

        var ordens = await OrdemServicoRepository.GetAllAsync(new Preferencias(), Delta, new LoggerConfiguration().CreateLogger());

        var ativa = Assert.Single(ordens);
        Assert.Equal("9001", ativa.codigoOS);
        Assert.Equal(new DateTime(2026, 3, 5), ativa.dataServico);
    }

    [Fact]
    public async Task PedidosEDevolucoes_LidosNoFormatoDoErp()
    {
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-US");

        var pedido = Assert.Single(await PedidoRepository.GetAllAsync(Delta, new Entidades { Produtos = [], Vendedores = [] }, false, Log.Logger));
        Assert.Equal([new DateTime(2026, 3, 5), new DateTime(2026, 3, 6)], new[] { pedido.dataInclusao, pedido.dataFaturamento });

        var devolucao = Assert.Single(await DevolucaoRepository.GetAllAsync(new Preferencias(), Delta, Log.Logger));
        // custoTotal 30 = qCom 1.5 × nCMCUnitario 20.
        Assert.Equal([1.5m, 52.5m, 30m], new[] { devolucao.qtde, devolucao.valorTotalItem, devolucao.custoTotal });
    }

    [Fact]
    public async Task Produtos_ComMenosDeTresCaracteristicas_TemAsQueFaltamComoND()
    {
        var produto = Assert.Single(await ProdutoRepository.GetAllAsync(new Preferencias(), Delta, Log.Logger)).Value;

        // Only slot 1 has content for this product, so the two missing categories are expected as
        // "ND".
        Assert.Equal(["Cozinha", "ND", "ND"], new[] { produto.categoria1, produto.categoria2, produto.categoria3 });
    }
}
