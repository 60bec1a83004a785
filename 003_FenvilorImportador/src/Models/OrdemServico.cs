/*
 * Turns one service order into semicolon-separated export rows, one per item, using the client and
 * seller dictionaries the caller passes in. GetRegistrosSalescope is an iterator, so nothing runs
 * until the result is enumerated, and each enumeration repeats the lookups. A cancelled order
 * yields no rows, and so does an order with no items. Each row has 30 columns in the same order as
 * the Pedido rows, with a fixed label or blanks where service orders carry no product data.
 */
using System;
using System.Collections.Generic;
using FenvilorImportador.Extensions;
using FenvilorImportador.Helpers;
using FenvilorImportador.Services;

namespace FenvilorImportador.Models
{
    public class OrdemServico
    {
        public string numeroOS { get; set; } = string.Empty;
        public string codigoOS { get; set; } = string.Empty;
        public string codigoCliente { get; set; } = string.Empty;
        public string etapa { get; set; } = string.Empty;
        public string cancelado { get; set; } = string.Empty;
        public string temRecibo { get; set; } = string.Empty;
        public string numRecibo { get; set; } = string.Empty;
        public long? codigoVendedor { get; set; }
        public List<OrdemServicoItem> itens = new List<OrdemServicoItem>();
        public DateTime dataServico{ get; set; }

        public IEnumerable<string> GetRegistrosSalescope(string nomeEmpresa, Dictionary<string, Cliente> clientes, Dictionary<long, Vendedor> vendedores)
        {
            var cliente = clientes.ConsultarCliente(this.codigoCliente);
            var vendedor = vendedores.ConsultarVendedor(this.codigoVendedor);

            // Only the exact upper-case "S" cancels; any other value, including "s" or empty, lets
            // the rows through.
            if (this.cancelado == "S") yield break;

            var nf = "OS" + this.numeroOS.Right(8);
            var filial = nomeEmpresa;
            var estado = cliente?.estado ?? "ND";
            var cidade = cliente != null ? cliente.cidade.Left(50) : "ND";
            // A receipt flag of exactly "S" labels the row as billed by receipt; any other value
            // reports the order as open.
            var situacao = this.temRecibo == "S" ? "OS por Recibo" : "OS em Aberto";
            var gerente = "";
            var representante = vendedor != null ? vendedor.nome : "Vendedor Não informado";
            var canal = "";
            var segmento = EtapaServicesOld.GetDescricaoEtapa(this.etapa);
            var nomeCliente = cliente != null ? cliente.nomeFantasia.Left(50) : "Cliente " + this.codigoCliente;
            var dataEmissao = this.dataServico;

            // Joins street, neighbourhood and number with commas; without a client the address
            // column is left blank.
            var endereco = cliente != null ? $"{cliente.endereco}, {cliente.bairro}, {cliente.numero.Left(150)}" : "";
            var cep = cliente?.cep ?? "";
            var telefone = cliente?.GetTelefones() ?? "";
            var email = cliente?.GetEmail() ?? "";
            // Without a client the tax-ID columns fall back to eight and four zeros, so both
            // columns stay filled.
            var cnpjParte1 = cliente?.GetCNPJParteInicial() ?? "00000000";
            var cnpjParte2 = cliente?.GetCNPJParteFinal() ?? "0000";
            
            foreach (var itemOrdemServico in this.itens)
            {
                var produto = itemOrdemServico != null 
                    ? itemOrdemServico.descricao.Left(50) : "Descrição do Serviço não informada.";
                
                var quantidade = itemOrdemServico.quantidade;

                // The total is computed as unit price times quantity, e.g. 12.50 × 4 gives 50.00;
                // the discount is fixed at zero, so the revenue column always equals the total.
                var valorTotal = itemOrdemServico.valorUnitario * quantidade;
                var desconto = 0;
                var faturamento = valorTotal - desconto;

                // The date is split into day, month and four-digit year columns, and {0:N} formats
                // amounts with the current culture's separators and two decimals, so 1234.5
                // becomes "1,234.50" under en-US; columns ten to thirteen hold "Serviço" and
                // blanks, and the last three are empty.
                var linha = string.Join(";",
                    nf.Left(10),
                    filial.Left(50),
                    estado.Left(2),
                    cidade.Left(50),
                    situacao,
                    gerente.Left(50),
                    representante.Left(50),
                    canal.Left(50),
                    segmento.Left(50),
                    "Serviço",
                    "",
                    "",
                    "",
                    StringExtensions.RemoveJunk(produto.Left(50)),
                    StringExtensions.RemoveJunk(nomeCliente.Left(100)),
                    dataEmissao.ToString("dd"),
                    dataEmissao.ToString("MM"),
                    dataEmissao.ToString("yyyy"),
                    string.Format("{0:N}", valorTotal),
                    string.Format("{0:N}", faturamento),
                    quantidade.ToString(),
                    cnpjParte1.Left(8),
                    cnpjParte2.Left(4),
                    endereco.Left(150),
                    cep.Left(9),
                    telefone.Left(100),
                    StringExtensions.RemoveJunk(email.Left(100)),
                    "",
                    "",
                    ""
                );
                yield return linha;
            }
        }
    }
    
    public class OrdemServicoItem
    {
        public string descricao { get; set; }
        public decimal quantidade { get; set; }
        public decimal valorUnitario { get; set; }
        public decimal valorISS { get; set; }
        public decimal valorDesconto { get; set; }
    }
}
