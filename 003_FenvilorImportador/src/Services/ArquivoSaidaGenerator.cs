/*
 * Builds the lines of a company's billing CSV and writes them to disk. CriaCSVVazio must run
 * first: it replaces any existing file with one holding only the Latin-1 header row. The row
 * builders return lazy sequences of strings, and callers then add them through the static locked
 * append. The header and the appends both use ISO-8859-1, so the whole file shares one encoding.
 */
using FenvilorImportador.Core.Enums;
using FenvilorImportador.Models;
using Fenvilor.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Salescope.Helpers;
using System.Text;
using Serilog;
using Serilog.Events;
using System.Collections.Concurrent;

namespace FenvilorImportador.Services
{
    public partial class ArquivoSaidaGenerator
    {
        /// <summary>
        /// Only the instance methods log; the static append method has no access to this logger.
        /// </summary>
        private Serilog.ILogger _log;
        public ArquivoSaidaGenerator(Serilog.ILogger log)
        {
            _log = log;
        }

        //Cria um csv em branco para ser preenchido posteriormente
        public void CriaCSVVazio(string arquivoCSV)
        {
            try
            {
                ExcluiArquivoSeExistir(arquivoCSV);

                AdicionaCabecalho(arquivoCSV);

                _log.Debug("[Criação de arquivo CSV]: Arquivo CSV em branco criado em {0}", arquivoCSV);
            }
            catch(Exception ex)
            {
                _log.Error(ex, "[Criação de arquivo CSV]: Erro ao criar arquivo CSV em branco");
                // Rethrows after logging so the caller still sees the failure and does not go on
                // to append rows to a missing or partial file.
                throw;
            }

            void ExcluiArquivoSeExistir(string arquivoCSV)
            {
                if (File.Exists(arquivoCSV))
                {
                    File.Delete(arquivoCSV);
                }
            }            
            void AdicionaCabecalho(string arquivoCSV)
            {
                // The column order here must match the field order of every row produced by the
                // builders, since rows are appended without their own header.
                string[] csvHeader = { "NF", "Filial", "Estado", "Cidade", "Região", "Gerente", "Representante", "Canal", "Segmento", "Marca", "Linha", "Grupo", "Subgrupo", "Produto", "Cliente", "Dia", "Mês", "Ano", "Valor", "Rentabilidade", "Quantidade", "CNPJ - Inicio", "CNPJ - Fim", "Endereço", "CEP", "Telefone", "Email", "Observações do cliente", "Código do Produto", "Etapa" };
                string header = string.Join(";", csvHeader);
                // Latin-1 lets accented names such as "Região" and "Mês" be written as single
                // bytes, matching the encoding used by the appends.
                File.WriteAllText(arquivoCSV, header + "\n", Encoding.GetEncoding("ISO-8859-1"));
            }
        }

        //thread safe
        public static void EscreveNoArquivoDeFormaSegura(string caminhoArquivoCSV, IEnumerable<string> strings)
        {
            // Interning makes equal path strings resolve to one shared object, so concurrent
            // writers to the same path text take the same lock and their lines do not interleave.
            lock (string.Intern(caminhoArquivoCSV))
            {
                File.AppendAllLines(path: caminhoArquivoCSV, strings, Encoding.GetEncoding("ISO-8859-1"));
            }
        }

        //Retorna as linhas do CSV das vendas de produto e das notas de Venda, Remessa e Importadas
        public IEnumerable<string> GetRegistrosNota(Empresa empresa, Parametros preferencias, DadosDaEmpresa dadosEmpresa)
        {
            _log.Debug("[Preencher arquivo CSV]: Iniciando importação de vendas da empresa {0}", empresa.Nome);
            // Materialised once so the four row sources below share the same filtered stage list
            // of product-sale stages.
            List<EtapaFaturamento> etapasPedidos = dadosEmpresa.Etapas.Where(x => x.Tipo == eTipoEtapaFaturamento.VendaProduto).ToList();
            // Concat defers its work, so the rows come out in a fixed order: product sales, then
            // sale, shipment and imported invoice rows.
            return GetRegistrosVendaProduto(etapasPedidos).Concat(GetRegistrosNotaFiscal(empresa, etapasPedidos, eTipoNota.Venda, dadosEmpresa.NotasVenda))
                                                            .Concat(GetRegistrosNotaFiscal(empresa, etapasPedidos, eTipoNota.Remessa, dadosEmpresa.NotasRemessa))
                                                            .Concat(GetRegistrosNotaFiscal(empresa, etapasPedidos, eTipoNota.NotaImportada, dadosEmpresa.NotasImportadas));

            // Pedidos ainda não faturados, apenas quando a opção de pedidos em aberto está ligada
            IEnumerable<string> GetRegistrosVendaProduto(List<EtapaFaturamento> etapas) =>
                !preferencias.UtilizaPedidosEmAberto
                    ? []
                    : dadosEmpresa.Pedidos.Values.Where(pedido => pedido.faturado != "S")
                        .SelectMany(pedido => pedido.GetRegistrosSalescope(empresa.Nome, dadosEmpresa.Clientes, etapas));

            IEnumerable<string> GetRegistrosNotaFiscal(Empresa empresa, List<EtapaFaturamento> etapas, eTipoNota tipo, List<JToken> notas) =>
                notas.Where(nota => !empresa.NfIgnorar.Contains((string?)nota["ide"]?["nNF"]))
                    .SelectMany(nota => Linhas(ExtrairNfFormatoSalescope(nota, empresa, preferencias, etapas, tipo, dadosEmpresa)));
        }

        public IEnumerable<string> GetRegistrosServicos(Empresa empresa, DadosDaEmpresa dadosEmpresa)
        {
            // The catch only covers building the sequence; Concat defers enumeration, so errors
            // raised later while reading rows bypass this log.
            try
            {
                _log.Debug("[Preencher arquivo CSV {0}]: Iniciando importação de serviços", empresa.Nome);
                var etapasServicos = dadosEmpresa.Etapas.Where(x => x.Tipo == eTipoEtapaFaturamento.VendaServico).ToList();

                // Service order rows linked to sales come before service invoice rows, and the
                // company's NfseIgnorar value is passed to the invoice step.
                return GetRegistrosOsAssociadasAVendas().Concat(GetRegistrosNotaServico(dadosEmpresa.NotasServico, etapasServicos, empresa.NfseIgnorar));
            }
            catch(Exception ex)
            {
                _log.Error(ex, "[Preencher arquivo CSV {0}]: Erro", empresa.Nome);
                throw;
            }

            // Uma OS faturada por NFS-e entra pela linha da nota, não também como OS
            IEnumerable<string> GetRegistrosOsAssociadasAVendas()
            {
                var osFaturadas = dadosEmpresa.NotasServico.Select(nfse => (string?)nfse["OrdemServico"]?["nCodigoOS"]).ToHashSet();
                return dadosEmpresa.OrdensDeServico.Values.Where(os => !osFaturadas.Contains(os.codigoOS))
                    .SelectMany(os => os.GetRegistrosSalescope(empresa.Nome, dadosEmpresa.Clientes, dadosEmpresa.Vendedores));
            }

            IEnumerable<string> GetRegistrosNotaServico(List<JToken> notas, List<EtapaFaturamento> etapas, List<string> nfseIgnorar) =>
                notas.Where(nfse => !nfseIgnorar.Contains((string?)nfse["Cabecalho"]?["nNumeroNFSe"]))
                    .SelectMany(nfse => Linhas(ExtrairNfseFormatoCyreren(nfse, empresa, dadosEmpresa, etapas)));
        }
    }
}
