/*
 * Turns one sales note into one text line per item, applying the company's CFOP filters and the
 * configured rules for taxes, order discounts, returns and freight. Notes with a cancellation or
 * voiding date, or whose order is cancelled or denied, yield null; an unknown client yields an
 * empty string. Returns lower quantity and value from two sources, the Devolucao records of the
 * order and the item's own returned quantity, and only items left with a positive quantity are
 * written.
 */
using FenvilorImportador.Extensions;
using FenvilorImportador.Helpers;
using FenvilorImportador.Models;
using Fenvilor.Core;
using System.Globalization;
using System.Linq;
using System.Text;

namespace FenvilorImportador.Services
{
    public partial class ArquivoSaidaGenerator
    {
        private static string ExtrairNfFormatoSalescope(dynamic notaFiscal, Empresa empresa, Parametros preferencias, List<EtapaFaturamento> etapasDeVendas, eTipoNota tipo, DadosDaEmpresa dadosDaEmpresa)
        {
            // The order is looked up first because its cancelado and denegado flags take part in
            // the status check.
            var nIdPedido = (string)notaFiscal["compl"]["nIdPedido"];
            Pedido pedido = dadosDaEmpresa.Pedidos.ConsultarPedido(nIdPedido);

            // The note goes on only when it has no dCan or dInut value other than "", and the
            // order is unknown or not flagged "S" as cancelled or denied.
            if (!((notaFiscal != null) && ((notaFiscal["ide"]["dCan"] != "") || (notaFiscal["ide"]["dInut"] != ""))) && ((pedido == null) || ((pedido.cancelado != "S") && (pedido.denegado != "S"))))
            {
                string codClienteIntegracao = (string)notaFiscal["nfDestInt"]["nCodCli"];
                Cliente cliente = dadosDaEmpresa.Clientes.ConsultarCliente(codClienteIntegracao);
                // Without a registered client the whole note is skipped, unlike the service
                // invoice, which uses a placeholder.
                if (cliente == null) { return ""; }

                dynamic det = notaFiscal["det"];

                string serie = (string)notaFiscal["ide"]["serie"];
                string notaFiscalNumero;
                // With a series the document is number-series, e.g. nNF 123 and serie 1 give
                // "123-1"; a blank series leaves the number alone.
                if (!serie.Trim().Equals(""))
                    notaFiscalNumero = ((string)notaFiscal["ide"]["nNF"]) + "-" + serie;
                else
                    notaFiscalNumero = ((string)notaFiscal["ide"]["nNF"]);

                string documento = notaFiscalNumero;
                string nomeEmpresa = empresa.Nome;
                string uf = cliente.estado;
                string cidade = cliente.cidade.Left(50);
                string natureza = tipo.GetDescricao();
                string fornecedor = "";
                string pagamento = ExtrairCondicaoPagamento(notaFiscal, dadosDaEmpresa, pedido);
                string vendedor = ""; // Vendedor da pedido
                string status = "Faturado";
                string cliente_nome_fantasia = cliente.nomeFantasia.Left(50);
                DateTime emissao = Convert.ToDateTime(((string)notaFiscal["ide"]["dEmi"]), CultureInfo.GetCultureInfo("pt-BR"));
                string endereco = $"{cliente.endereco}, {cliente.bairro}, {cliente.numero.Left(150)}";
                string cep = cliente.cep;
                string fone = cliente.GetTelefones();
                string email = cliente.email.Left(100);
                string cnpjRaizBaseSimples = cliente?.GetCNPJParteInicial() ?? "00000000";
                string cnpjRaizBaseFilial = cliente?.GetCNPJParteFinal() ?? "0000";
                // Empty when the note has no nIdPedDev; the same value goes on every line of the
                // note.
                string pedidoDevolverVenda = (string)notaFiscal["pedido"]["nIdPedDev"] ?? "";
                // No order or no matching stage gives an empty stage description.
                string etapaDaVenda = etapasDeVendas.FirstOrDefault(e => e.Codigo == pedido?.etapa)?.Descricao ?? "";

                string GetNomeProduto(Produto produto)
                {
                    return produto.Descricao.Left(50);
                }

                StringBuilder stringBuilder = new StringBuilder();
                foreach (var nfe in det)
                {
                    string codProd = (string)nfe["nfProdInt"]["nCodProd"];
                    // Returns are found only through a known order, matched on its code and this
                    // product; several are summed into one.
                    Devolucao devolucao = (pedido == null) ? null : dadosDaEmpresa.Devolucoes.ConsultarDevolucao(pedido.codigoPedido, codProd);
                    string codigo = (string)nfe["prod"]["CFOP"];

                    // An empty exclusive list lets every CFOP through; otherwise only listed ones
                    // pass, and the ignore list then drops its own. Entries are trimmed,
                    // lower-cased, deduplicated and stripped of blanks.
                    var cfopExclusivos = empresa.CfopExclusivo.Select(x => x.Trim().ToLower()).Distinct().Where(x => !string.IsNullOrEmpty(x)).ToArray();
                    if (cfopExclusivos.Length == 0 || cfopExclusivos.Contains(codigo))
                    {
                        var cfopIgnorar = empresa.CfopIgnorar.Select(x => x.Trim().ToLower()).Distinct().Where(x => !string.IsNullOrEmpty(x)).ToArray();
                        if (!cfopIgnorar.Contains(codigo))
                        {
                            Produto produto = dadosDaEmpresa.Produtos.ConsultarProduto(codProd);
                            // An unregistered product falls back to its integration code as the
                            // code, and "Produto" plus that code as the name.
                            string codigoSap = produto != null ? produto.Codigo : (string)nfe["nfProdInt"]["nCodProd"];
                            string nomeDoItem = produto != null ? GetNomeProduto(produto) : "Produto " + (string)nfe["nfProdInt"]["nCodProd"];

                            if (nomeDoItem.Contains("(COMPLETO) 50X") && codigoSap != "2801981")
                                Console.WriteLine("");

                            // Numbers are parsed by turning points into commas and reading them in
                            // pt-BR, so "2.5" is read as 2.5.
                            decimal qtdDaNota = decimal.Parse(((string)nfe["prod"]["qCom"]).Replace(".", ","), CultureInfo.GetCultureInfo("pt-BR"));

                            // Valor do frete repetido
                            decimal frete = decimal.Parse(((string)nfe["prod"]["vOutro"]).Replace(".", ","), CultureInfo.GetCultureInfo("pt-BR"));
                            decimal valor;
                            // Without AbateImpostos the value is vTotItem plus vOutro; with it,
                            // vProd alone is used.
                            if (!preferencias.AbateImpostos)
                            {
                                valor = frete + decimal.Parse(((string)nfe["prod"]["vTotItem"]).Replace(".", ","), CultureInfo.GetCultureInfo("pt-BR"));
                            }
                            else
                            {
                                valor = decimal.Parse(((string)nfe["prod"]["vProd"]).Replace(".", ","), CultureInfo.GetCultureInfo("pt-BR"));
                            }

                            // Valor da nota (apenas os descontos do pedido são contabilizados)
                            decimal valorDaNota = valor;
                            // vDesc is subtracted only when the order discount is enabled.
                            if (preferencias.UtilizaDescontoPedido)
                                valorDaNota = valorDaNota - decimal.Parse(((string)nfe["prod"]["vDesc"]).Replace(".", ","), CultureInfo.GetCultureInfo("pt-BR"));

                            // The summed return's quantity and total come off before freight is
                            // added.
                            if (devolucao != null)
                            {
                                qtdDaNota -= devolucao.qtde;
                                valorDaNota -= devolucao.valorTotalItem;
                            }

                            // Aplica o frete
                            if (preferencias.UtilizaValorFrete)
                                valorDaNota = valorDaNota + decimal.Parse(((string)nfe["prod"]["vFrete"]).Replace(".", ","), CultureInfo.GetCultureInfo("pt-BR"));

                            // Calcula o valor de custo para quantidade informada
                            var nItemQtdDevolvida = ((string)nfe["itemPedido"]["nItemQtdDevolvida"]);
                            
                            // A nonzero returned quantity on the item lowers the quantity and
                            // removes its share at the current unit value, e.g. 10 units worth 200
                            // with 2 returned give 8 units worth 160.
                            if (!string.IsNullOrWhiteSpace(nItemQtdDevolvida) && System.Convert.ToDecimal(nItemQtdDevolvida.Replace(".", ","), CultureInfo.GetCultureInfo("pt-BR")) != 0)
                            {
                                decimal qtdDevolvida = System.Convert.ToDecimal(nItemQtdDevolvida.Replace(".", ","), CultureInfo.GetCultureInfo("pt-BR"));
                                decimal valorUnitario = qtdDaNota != 0 ? valorDaNota / qtdDaNota : 0;
                                qtdDaNota -= qtdDevolvida;
                                valorDaNota -= qtdDevolvida * valorUnitario;
                            }

                            // Items with nothing left after returns produce no line.
                            if (qtdDaNota > 0)
                            {
                                // Cost uses the remaining quantity, so returned units carry no
                                // cost.
                                var custoTotal = GetCustoTotal(nfe["prod"], qtdDaNota);

                                // Gerar novo registro
                                string marca = produto?.Marca ?? "";
                                string linha = produto?.Linha ?? "";
                                string grupo = produto?.Grupo ?? "";
                                string subGrupo = "";
                                string categoria1 = produto?.categoria1 ?? "";
                                string categoria2 = produto?.categoria2 ?? "";
                                string categoria3 = produto?.categoria3 ?? "";

                                // The value goes in twice, as the line value and, less the cost,
                                // as the next argument, e.g. 160 − 100 = 60.
                                Registro registro = new Registro(documento, nomeEmpresa, uf, cidade, natureza, fornecedor, pagamento, vendedor, status, marca,
                                                                 linha, grupo, subGrupo, nomeDoItem, cliente_nome_fantasia, emissao, valorDaNota, valorDaNota - custoTotal,
                                                                 qtdDaNota, new CNPJ(cnpjRaizBaseSimples, cnpjRaizBaseFilial), endereco, cep, fone, email,
                                                                 pedidoDevolverVenda, categoria1, categoria2, categoria3, codigoSap, etapaDaVenda);

                                stringBuilder.AppendLine(registro.ConvertToText());
                            }
                        }
                    }
                }
                return stringBuilder.ToString();
            }

            // null, unlike the "" returned for an unknown client, marks a note rejected by the
            // status check.
            return null;
        }
    }
}
