/*
 * Builds one company's data in memory with small factories, runs it through one shared
 * ArquivoSaidaGenerator and splits each returned row on ';' so assertions can pick columns by
 * index. Dados supplies a default case: invoiced order 3001, sale note 1001 with a single CFOP
 * 5102 item, customer 1001, two products and two billing stages. Each test overrides only the
 * lists it is about. Expected amounts go through N, the current culture's "N" format, so the same
 * assertions hold under both cultures the closing theory switches to.
 */
using System.Globalization;
using Fenvilor.Core;
using FenvilorImportador.Core.Enums;
using FenvilorImportador.Models;
using FenvilorImportador.Services;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fenvilor.Tests;

/// <summary>
/// The rules of the CSV rows, through GetRegistrosNota and GetRegistrosServicos as Program calls
/// them, on one company's data as the repositories hand it on.
/// </summary>
public class ArquivoSaidaGeneratorTests
{
    /// <summary>
    /// Serilog's global Log.Logger discards events unless the host configures one, so the generator
    /// logs nowhere here; every test of the class shares this instance.
    /// </summary>
    static readonly ArquivoSaidaGenerator Gerador = new(Serilog.Log.Logger);

    /// <summary>
    /// The result depends on CurrentCulture: N(210) is "210.00" under en-US and "210,00" under
    /// pt-BR.
    /// </summary>
    static string N(decimal valor) => string.Format("{0:N}", valor);

    // Nota de venda do pedido 3001 ao cliente 1001: 2 unidades de cada produto, vProd 200, vTotItem 210, desconto 10, frete 15, custo unitário 60
    static JObject Nota(string nNF, params string[] cfops) => JObject.FromObject(new
    {
        ide = new { nNF, serie = "1", dEmi = "05/03/2026", dCan = "", dInut = "" },
        compl = new { nIdPedido = "3001" },
        nfDestInt = new { nCodCli = "1001" },
        pedido = new { nIdPedDev = "" },
        condicaoPagamento = new { cCodIntCondPag = "00011", cCodigo = "11", cDesCondPag = "Paga Na Venda", cDescricao = " ", cSimples = "S", nNrParcelas = 1 },
        det = cfops.Select((cfop, i) => new
        {
            nfProdInt = new { nCodProd = $"200{i + 1}" },
            prod = new { CFOP = cfop, qCom = 2, vProd = 200.0, vTotItem = 210.0, vDesc = 10.0, vFrete = 15.0, vOutro = 0, nCMCUnitario = 60.0 },
            itemPedido = new { nItemQtdDevolvida = 0 },
        }),
    });

    /// <summary>
    /// numeroPedido is "000" + codigo, so Pedido("3002", ...) is number "0003002" and its
    /// open-order row is expected as "PE0003002"; its one item is 2 of PRD-001 for 200, and etapa
    /// "60" maps to "Faturado" in Dados.
    /// </summary>
    static Pedido Pedido(string codigo, string faturado, string cancelado = "N") => new()
    {
        codigoPedido = codigo, numeroPedido = "000" + codigo, codigoCliente = "1001", etapa = "60", faturado = faturado, cancelado = cancelado,
        dataInclusao = new DateTime(2026, 3, 2),
        itens = [new PedidoProduto { produto = new Produto { Codigo = "PRD-001", Descricao = "Cafeteira" }, quantidade = 2, valorTotal = 200 }],
    };

    /// <summary>
    /// Each OS is for customer 1001 and seller 501 ("Ana Souza" in Dados), with etapa "50", which
    /// Dados maps to the service stage "Faturar", and one item of 1 × 350.
    /// </summary>
    static OrdemServico OS(string codigo) => new()
    {
        codigoOS = codigo, numeroOS = codigo, codigoCliente = "1001", codigoVendedor = 501, etapa = "50", dataServico = new DateTime(2026, 4, 20),
        itens = [new OrdemServicoItem { descricao = "Manutenção", quantidade = 1, valorUnitario = 350 }],
    };

    /// <summary>
    /// An NFSe points at its OS through OrdemServico.nCodigoOS; status defaults to "F", and a test
    /// passes "C" for one that must give no row.
    /// </summary>
    static JObject Nfse(string numero, string codigoOS, string status = "F") => JObject.FromObject(new
    {
        Cabecalho = new { nNumeroNFSe = numero, cStatusNFSe = status, nCodigoCliente = "1001" },
        OrdemServico = new { nCodigoOS = codigoOS },
        Emissao = new { cDataEmissao = "20/04/2026" },
    });

    /// <summary>
    /// Omitted lists get the defaults; pedidos and ordens become dictionaries by code, and
    /// ToDictionary throws on a repeated code. Product keys "2001" and "2002" are the nCodProd
    /// values Nota gives its first and second items, so the first CFOP passed to Nota becomes
    /// PRD-001 and the second PRD-002.
    /// </summary>
    static DadosDaEmpresa Dados(List<JToken>? notas = null, List<Pedido>? pedidos = null, List<Devolucao>? devolucoes = null,
        List<OrdemServico>? ordens = null, List<JToken>? nfses = null) => new()
    {
        Pedidos = (pedidos ?? [Pedido("3001", "S")]).ToDictionary(x => x.codigoPedido),
        Clientes = new() { ["1001"] = new Cliente { codigoCliente = "1001", nomeFantasia = "Mercado Central", cidade = "São Paulo", estado = "SP", cnpjCpf = "12.345.678/0001-90" } },
        Produtos = new()
        {
            ["2001"] = new Produto { Codigo = "PRD-001", Descricao = "Cafeteira", Marca = "Brasa" },
            ["2002"] = new Produto { Codigo = "PRD-002", Descricao = "Moedor", Marca = "Brasa" },
        },
        OrdensDeServico = (ordens ?? []).ToDictionary(x => x.codigoOS),
        Vendedores = new() { [501] = new Vendedor { codigoVendedor = 501, nome = "Ana Souza" } },
        Devolucoes = devolucoes ?? [],
        NotasVenda = notas ?? [Nota("1001", "5102")],
        NotasRemessa = [],
        NotasImportadas = [],
        NotasServico = nfses ?? [],
        Etapas =
        [
            new EtapaFaturamento { Codigo = "60", Descricao = "Faturado", Tipo = eTipoEtapaFaturamento.VendaProduto },
            new EtapaFaturamento { Codigo = "50", Descricao = "Faturar", Tipo = eTipoEtapaFaturamento.VendaServico },
        ],
    };

    /// <summary>
    /// The default company "Alfa" fills the Filial column unless a test passes its own Empresa.
    /// </summary>
    static List<string[]> Notas(DadosDaEmpresa dados, Empresa? empresa = null, Parametros? parametros = null) =>
        Gerador.GetRegistrosNota(empresa ?? new Empresa { Nome = "Alfa" }, parametros ?? new Parametros(), dados).Select(l => l.Split(';')).ToList();

    [Fact]
    public void LinhaDaNota_TemValorRentabilidadeCondicaoDePagamentoEEtapa()
    {
        var linha = Assert.Single(Notas(Dados()));

        // The payment column is expected as cCodIntCondPag, cDesCondPag and "Simples" for cSimples
        // "S", joined with " - ".
        Assert.Equal(["1001-1", "Alfa", "SP", "São Paulo", "Venda", "", "00011 - Paga Na Venda - Simples", "", "Faturado", "Brasa"], linha[..10]);
        Assert.Equal("Cafeteira", linha[13]);
        // Worked: value is vTotItem 210; profit is 210 − 2 units × cost 60 = 90; CNPJ
        // 12.345.678/0001-90 is expected as "12345678" and "0001".
        Assert.Equal([N(210), N(90), "2", "12345678", "0001"], linha[18..23]);
        Assert.Equal(["PRD-001", "Faturado"], linha[^2..]);
    }

    [Fact]
    public void ListasDeCfop_RestringemOuExcluemOsItens()
    {
        var dados = Dados([Nota("1001", "5102", "5405")]);

        // CfopIgnorar ["5405"] must drop the second item, leaving PRD-001; the padded " 5405 " in
        // CfopExclusivo must still match, keeping only PRD-002.
        Assert.Equal("PRD-001", Assert.Single(Notas(dados, new Empresa { CfopIgnorar = ["5405"] }))[^2]);
        Assert.Equal("PRD-002", Assert.Single(Notas(dados, new Empresa { CfopExclusivo = [" 5405 "] }))[^2]);
        // Lists holding only a blank entry are expected to filter nothing, so both items give
        // rows.
        Assert.Equal(2, Notas(dados, new Empresa { CfopIgnorar = [""], CfopExclusivo = [""] }).Count);
    }

    [Fact]
    public void ListasDeExcecao_IgnoramNotasENfses()
    {
        // NfIgnorar matches nNF, so note 1001 goes and only "1002-1" remains.
        Assert.Equal("1002-1", Assert.Single(Notas(Dados([Nota("1001", "5102"), Nota("1002", "5102")]), new Empresa { NfIgnorar = ["1001"] }))[0]);

        var dados = Dados(ordens: [OS("7001"), OS("7002")], nfses: [Nfse("801", "7001"), Nfse("802", "7002")]);
        // NfseIgnorar matches the NFSe number, which is the first column of a service row.
        var servicos = Gerador.GetRegistrosServicos(new Empresa { NfseIgnorar = ["801"] }, dados).Select(l => l.Split(';')[0]);
        Assert.Equal(["802"], servicos);
    }

    [Fact]
    public void NotasEPedidosCancelados_SaoDescartados()
    {
        var cancelada = Nota("1001", "5102");
        // Any text in dCan marks the note as cancelled.
        cancelada["ide"]!["dCan"] = "06/03/2026";
        Assert.Empty(Notas(Dados([cancelada])));

        // The default note's nIdPedido is 3001, the same order cancelled here, so the empty result
        // expects both the note and the open order dropped even with UtilizaPedidosEmAberto on.
        var dePedidoCancelado = Dados(pedidos: [Pedido("3001", "N", cancelado: "S")]);
        Assert.Empty(Notas(dePedidoCancelado, parametros: new Parametros { UtilizaPedidosEmAberto = true }));
    }

    [Fact]
    public void OpcoesDeDescontoFreteEImpostos_MudamOValor()
    {
        decimal Valor(Parametros parametros) => decimal.Parse(Assert.Single(Notas(Dados(), parametros: parametros))[18]);

        // Worked: default 210 is vTotItem; AbateImpostos gives vProd 200; discount gives 210 − 10
        // = 200; freight 210 + 15 = 225; all three start from vProd: 200 − 10 + 15 = 205.
        Assert.Equal(210, Valor(new Parametros()));
        Assert.Equal(200, Valor(new Parametros { AbateImpostos = true }));
        Assert.Equal(200, Valor(new Parametros { UtilizaDescontoPedido = true }));
        Assert.Equal(225, Valor(new Parametros { UtilizaValorFrete = true }));
        Assert.Equal(205, Valor(new Parametros { AbateImpostos = true, UtilizaDescontoPedido = true, UtilizaValorFrete = true }));
    }

    [Fact]
    public void Devolucao_AbateDaVendaDeOrigem()
    {
        // Each return takes back 1 unit of product 2001 worth 100.
        Devolucao Devolucao(string pedidoOrigem) => new() { codigoPedido = "3010", codigoPedidoOrigem = pedidoOrigem, codigoProduto = "2001", qtde = 1, valorTotalItem = 100 };

        // The return from order 3999 matches no sale and must change nothing; the one from 3001
        // leaves 210 − 100 = 110, quantity 1 and profit 110 − 1 × 60 = 50.
        var linha = Assert.Single(Notas(Dados(devolucoes: [Devolucao("3001"), Devolucao("3999")])));
        Assert.Equal([N(110), N(50), "1"], linha[18..21]);

        // Two returns of 3001 take both units back, and the row is expected to vanish rather than
        // show quantity 0.
        Assert.Empty(Notas(Dados(devolucoes: [Devolucao("3001"), Devolucao("3001")])));
    }

    [Fact]
    public void PedidosEmAberto_SoComAOpcaoESoOsNaoFaturados()
    {
        // With no notes only orders can give rows; 3001 is invoiced, 3002 is not.
        var dados = Dados(notas: [], pedidos: [Pedido("3001", "S"), Pedido("3002", "N")]);

        Assert.Empty(Notas(dados));
        var linha = Assert.Single(Notas(dados, parametros: new Parametros { UtilizaPedidosEmAberto = true }));
        Assert.Equal(["PE0003002", "Alfa", "SP", "São Paulo", "Pedido em Aberto"], linha[..5]);
        // The open order's profit equals its value, 200, with no cost taken off; its last column
        // is the stage of etapa "60".
        Assert.Equal([N(200), N(200), "2"], linha[18..21]);
        Assert.Equal("Faturado", linha[^1]);
    }

    [Fact]
    public void OrdemDeServico_FaturadaPorNfse_EntraUmaVezSo()
    {
        // This OS has no NFSe; its zero-padded number is expected to come out as "OS00007002".
        var aberta = OS("7002");
        aberta.numeroOS = "000000007002";
        var dados = Dados(ordens: [OS("7001"), aberta, OS("7003")], nfses: [Nfse("801", "7001"), Nfse("802", "7003", status: "C")]);

        var linhas = Gerador.GetRegistrosServicos(new Empresa { Nome = "Alfa" }, dados).Select(l => l.Split(';')).ToList();

        // Expected: the open OS first, then NFSe 801 once; no row for OS 7001 itself, nor for OS
        // 7003 or its cancelled NFSe 802.
        Assert.Equal(["OS00007002", "801"], linhas.Select(l => l[0]));
        Assert.All(linhas, l => Assert.Equal(30, l.Length));
        // The NFSe row takes seller and stage from its OS: "Ana Souza" from seller 501 and
        // "Faturar" from etapa "50", with value and profit both 350.
        Assert.Equal(["OS Faturada", "", "Ana Souza"], linhas[1][4..7]);
        Assert.Equal([N(350), N(350), "1"], linhas[1][18..21]);
        Assert.Equal("Faturar", linhas[1][^1]);
    }

    [Theory]
    [InlineData("pt-BR")]
    [InlineData("en-US")]
    public void NumerosEDatasDoErp_LidosIgualEmQualquerCultura(string cultura)
    {
        // CurrentCulture is changed for the running thread, so the previous culture is put back in
        // finally even when an assertion fails.
        var anterior = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo(cultura);
        try
        {
            // 2 unidades a 210.5 com 0.5 devolvida no pedido: 1.5 unidade por 157.875, custo 60.5 cada
            var nota = Nota("1001", "5102");
            nota["det"]![0]!["prod"]!["vTotItem"] = 210.5;
            nota["det"]![0]!["prod"]!["nCMCUnitario"] = 60.5;
            nota["det"]![0]!["itemPedido"]!["nItemQtdDevolvida"] = 0.5;

            var linha = Assert.Single(Notas(Dados([nota])));
            // Worked: 210.5 × 1.5 / 2 = 157.875; profit 157.875 − 1.5 × 60.5 = 67.125; dEmi
            // "05/03/2026" must split as day, month, year, and the quantity is expected in the
            // culture's own decimal form.
            Assert.Equal(["05", "03", "2026", N(157.875m), N(67.125m), 1.5m.ToString()], linha[15..21]);

            var nfse = Assert.Single(Gerador.GetRegistrosServicos(new Empresa(), Dados(ordens: [OS("7001")], nfses: [Nfse("801", "7001")])));
            Assert.Equal(["20", "04", "2026"], nfse.Split(';')[15..18]);
        }
        finally
        {
            CultureInfo.CurrentCulture = anterior;
        }
    }
}
