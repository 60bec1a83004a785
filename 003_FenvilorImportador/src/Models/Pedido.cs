/*
 * Holds sales orders, their item lines and products, and turns each order into semicolon-separated
 * rows, one per item, in the same 30-column layout used for service orders. GetRegistrosSalescope
 * reads the client dictionary and the list of billing stages passed in, and takes the product
 * category columns from each item's Produto. Registro is a flat record with that same column
 * order, and its ConvertToText builds such a row from its own fields, applying widths and
 * RemoveJunk to the text columns.
 */
using System;
using FenvilorImportador.Helpers;
using FenvilorImportador.Extensions;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;

namespace FenvilorImportador.Models
{
    public class Pedido
    {
        public string Id { get; set; } = string.Empty;
        public string codigoPedido { get; set; } = string.Empty;
        public string numeroPedido { get; set; } = string.Empty;
        public string codigoCliente { get; set; } = string.Empty;
        public string bloqueado { get; set; } = string.Empty;
        public string etapa { get; set; } = string.Empty;
        public string autorizado { get; set; } = string.Empty;
        public string cancelado { get; set; } = string.Empty;
        public string denegado { get; set; } = string.Empty;
        public string faturado { get; set; } = string.Empty;
        public string nomeVendedor { get; set; } = string.Empty;
        public long? codigoVendedor { get; set; }
        public DateTime dataInclusao { get; set; }
        public DateTime dataFaturamento { get; set; }
        public List<PedidoProduto> itens { get; set; } = new List<PedidoProduto>();

        /// <summary>
        /// Iterator: runs only when enumerated, and yields nothing for cancelled or denied orders
        /// or for an order with no items; otherwise it yields one row per item.
        /// </summary>
        public IEnumerable<string> GetRegistrosSalescope(string nomeEmpresa, Dictionary<string, Cliente> clientes, List<EtapaFaturamento> etapasDeVendas)
        {      
            // Both flags match only the exact upper-case "S"; the checks come before the client
            // lookup, so skipped orders never touch the dictionary.
            if (this.cancelado == "S") 
                yield break;
            if (this.denegado == "S") 
                yield break;
            
            var cliente = clientes.ConsultarCliente(this.codigoCliente);

            // The "PE" prefix keeps order numbers apart from the "OS" service rows that share the
            // same column.
            var nf = "PE" + this.numeroPedido.Right(8);
            
            var filial = nomeEmpresa;
            var estado = cliente != null ? cliente.estado : "ND";
            var cidade = cliente != null ? cliente.cidade.Left(50) : "ND";
            // Every exported order is labelled open, whatever its faturado or bloqueado flags say.
            var situacao = "Pedido em Aberto";
            var gerente = "";
            // The representative comes from the stored seller name, not from codigoVendedor; a
            // null or empty name becomes "Não Informado".
            var representante = !string.IsNullOrEmpty(this.nomeVendedor) ? this.nomeVendedor : "Não Informado";
            var canal = "";
            var nomeCliente = cliente != null ? cliente.nomeFantasia.Left(50) : "Cliente " + this.codigoCliente;

            // Street, neighbourhood and number are joined with commas; unlike service orders, a
            // missing client gives "Não Informado" rather than a blank.
            var endereco = cliente != null ? $"{cliente.endereco}, {cliente.bairro}, {cliente.numero.Left(150)}" : "Não Informado";
            var cep = cliente?.cep ?? "";
            var telefone = cliente?.GetTelefones() ?? "";
            var email = cliente?.GetEmail() ?? "";
            // Without a client the tax-ID parts default to eight and four zeros.
            var cnpjParte1 = cliente?.GetCNPJParteInicial() ?? "00000000";
            var cnpjParte2 = cliente?.GetCNPJParteFinal() ?? "0000";
           
            // The stage description is resolved once per order by matching Codigo against this
            // order's etapa; the first match wins, and no match leaves the last column empty.
            var etapa = etapasDeVendas.FirstOrDefault(e => e.Codigo == this.etapa)?.Descricao ?? "";

            foreach (var itemPedido in this.itens)
            {
                var produto = itemPedido.produto;
                var codigoDoProduto = produto != null ? produto.Codigo : "Sem código";
                // For a null product both fallbacks apply: the code column gets "Sem código" and
                // the name becomes "Produto sem código", because produto?.Codigo is null there.
                var nomeDoProduto = produto != null ? produto.Descricao.Left(50) : "Produto " + (produto?.Codigo ?? "sem código");
                var quantidade = itemPedido.quantidade;

                // Unlike service orders, the total is taken as stored on the item, not recomputed;
                // with desconto fixed at zero, revenue equals total, e.g. 80.00 gives 80.00 in
                // both columns.
                var valorTotal = itemPedido.valorTotal;
                var desconto = 0;
                var faturamento = valorTotal - desconto;

                // Column nine is blank; columns ten to thirteen carry categoria1, Linha,
                // categoria2 and categoria3, and are blank when the product is null. The date is
                // split into day, month and year, amounts use the culture-dependent {0:N} format,
                // column 28 is empty, and columns 29 and 30 hold the product code and the stage
                // description.
                var linha = string.Join(";", 
                    nf.Left(10),
                    filial.Left(50),
                    estado.Left(2),
                    cidade.Left(50),
                    situacao,
                    gerente.Left(50),
                    representante.Left(50),
                    canal.Left(50),
                    "",
                    produto != null ? produto.categoria1.Left(50).RemoveJunk() : "",
                    produto != null ? produto.Linha.Left(50).RemoveJunk() : "",
                    produto != null ? produto.categoria2.Left(50).RemoveJunk() : "",
                    produto != null ? produto.categoria3.Left(50).RemoveJunk() : "",
                    nomeDoProduto.Left(50).RemoveJunk(),
                    nomeCliente.Left(100).RemoveJunk(),
                    this.dataInclusao.ToString("dd"),
                    this.dataInclusao.ToString("MM"),
                    this.dataInclusao.ToString("yyyy"),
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
                    StringExtensions.RemoveJunk(codigoDoProduto).Left(50),
                    etapa
                );
                yield return linha;
            }
        }
    }

    /// <summary>
    /// A flat row record whose ConvertToText emits its fields in the same 30-column order as the
    /// GetRegistrosSalescope rows.
    /// </summary>
    public class Registro
    {
        public string NF { get; set; }
        public string Filial { get; set; }
        public string Estado { get; set; }
        public string Cidade { get; set; }
        public string Situacao { get; set; }
        public string Gerente { get; set; }
        public string Representante { get; set; }
        public string Canal { get; set; }
        public string Segmento { get; set; }
        public string Marca { get; set; }
        public string Linha { get; set; }
        public string Grupo { get; set; }
        public string Subgrupo { get; set; }
        public string Produto { get; set; }
        public string CodigoProduto { get; set; }
        public string Cliente { get; set; }
        public DateTime Emissao { get; set; }
        public decimal Valor { get; set; }
        public decimal Rentabilidade { get; set; }
        public decimal Quantidade { get; set; }
        public CNPJ Cnpj { get; set; }
        public string Endereco { get; set; }
        public string CEP { get; set; }
        public string Telefone { get; set; }
        public string Email { get; set; }
        public string Observacoes { get; set; }

        public string ProdutoCampo1 { get; set; }
        public string ProdutoCampo2 { get; set; }
        public string ProdutoCampo3 { get; set; }

        public string Etapa { get; set; }

        /// <summary>
        /// Stores each argument unchanged, with no validation; cnpj must not be null, because
        /// ConvertToText reads its Comeco and Fim.
        /// </summary>
        public Registro(string nf, string filial, string estado, string cidade, string situacao, string gerente, string representante,
            string canal, string segmento, string marca, string linha, string grupo, string subgrupo, 
            string produto, string cliente, DateTime emissao, decimal valor, decimal rentabilidade, decimal quantidade,
            CNPJ cnpj, string endereco, string cep, string telefone, string email, string observacoes, 
            string produtoCampo1, string produtoCampo2, string produtoCampo3, string codigoProduto, string etapa)
        {
            NF = nf;
            Filial = filial;
            Estado = estado;
            Cidade = cidade;
            Situacao = situacao;
            Gerente = gerente;
            Representante = representante;
            Canal = canal;
            Segmento = segmento;
            Marca = marca;
            Linha = linha;
            Grupo = grupo;
            Subgrupo = subgrupo;
            Produto = produto;
            Cliente = cliente;
            Emissao = emissao;
            Valor = valor;
            Rentabilidade = rentabilidade;
            Quantidade = quantidade;
            Cnpj = cnpj;
            Endereco = endereco;
            CEP = cep;
            Telefone = telefone;
            Email = email;
            Observacoes = observacoes;
            ProdutoCampo1 = produtoCampo1;
            ProdutoCampo2 = produtoCampo2;
            ProdutoCampo3 = produtoCampo3;
            CodigoProduto = codigoProduto;
            Etapa = etapa;
        }
            
        /// <summary>
        /// Widths differ from the order rows in places: NF is cut at 50, email at 200 and
        /// Observacoes at 500, and every text column except NF and the CNPJ parts passes through
        /// RemoveJunk. Valor and Rentabilidade use the culture-dependent {0:N} format, and the
        /// emission date is split into day, month and four-digit year columns.
        /// </summary>
        public string ConvertToText()
        {
            return string.Join(";",
                this.NF.Left(50),
                this.Filial.Left(50).RemoveJunk(),
                this.Estado.Left(2).RemoveJunk(),
                this.Cidade.Left(50).RemoveJunk(),
                this.Situacao.Left(50).RemoveJunk(),
                this.Gerente.Left(50).RemoveJunk(),
                this.Representante.Left(50).RemoveJunk(),
                this.Canal.Left(50).RemoveJunk(),
                this.Segmento.Left(50).RemoveJunk(),
                this.Marca.Left(50).RemoveJunk(),
                this.Linha.Left(50).RemoveJunk(),
                this.Grupo.Left(50).RemoveJunk(),
                this.Subgrupo.Left(50).RemoveJunk(),
                this.Produto.Left(50).RemoveJunk(),
                this.Cliente.Left(100).RemoveJunk(),
                this.Emissao.ToString("dd"),
                this.Emissao.ToString("MM"),
                this.Emissao.ToString("yyyy"),
                string.Format("{0:N}", this.Valor),
                string.Format("{0:N}", this.Rentabilidade),
                this.Quantidade.ToString(),
                this.Cnpj.Comeco.Left(8),
                this.Cnpj.Fim.Left(4),
                this.Endereco.Left(150).RemoveJunk(),
                this.CEP.Left(9).RemoveJunk(),
                this.Telefone.Left(100).RemoveJunk(),
                this.Email.Left(200).RemoveJunk(),
                this.Observacoes.Left(500).RemoveJunk(),
                this.CodigoProduto.RemoveJunk().Left(50),
                this.Etapa.RemoveJunk().Left(50)
            );
        }        
    }
    
    /// <summary>
    /// One order line with a product reference, quantity, taxes, discount and prices;
    /// GetRegistrosSalescope reads only produto, quantidade and valorTotal.
    /// </summary>
    public class PedidoProduto
    {
        public Produto produto { get; set; }
        public decimal quantidade { get; set; }
        public decimal valorIPI { get; set; }
        public decimal valorICMSSt { get; set; }
        public decimal valorDesconto { get; set; }
        public decimal valorTotal { get; set; }
        public decimal valorUnitario { get; set; }
        public decimal percentualDesconto { get; set; }
    }

    /// <summary>
    /// Catalogue entry whose string properties default to empty, so the Left and RemoveJunk calls
    /// on Descricao, Linha and categoria1 to 3 receive a string unless one is set to null.
    /// </summary>
    public class Produto
    {
        public string Id { get; set; } = string.Empty;
        public string CodigoProduto { get; set; } = string.Empty;
        public string Codigo { get; set; } = string.Empty;
        public string Descricao { get; set; } = string.Empty;
        public string Unidade { get; set; } = string.Empty;
        public string Grupo { get; set; } = string.Empty;
        public string Fornecedor { get; set; } = string.Empty;
        public string Marca { get; set; } = string.Empty;
        public bool Inativo { get; set; }
        public decimal Preco { get; set; }
        public decimal Peso { get; set; }
        public string CodigoEmpresa { get; set; } = string.Empty;
        public string Linha { get; set; } = string.Empty;
        public string categoria1 { get; set; } = string.Empty;
        public string categoria2 { get; set; } = string.Empty;
        public string categoria3 { get; set; } = string.Empty;
    }
}
