/*
 * Turns one service invoice into one text line per item of its service order, with the client,
 * seller and billing stage looked up in DadosDaEmpresa. Invoices not in status F, or whose order
 * is missing or has no items, yield an empty string; a missing client gets placeholder data
 * instead.
 */
using System.Globalization;
using System.Text;
using FenvilorImportador.Extensions;
using FenvilorImportador.Helpers;
using FenvilorImportador.Models;
using Fenvilor.Core;

namespace FenvilorImportador.Services
{
    public partial class ArquivoSaidaGenerator
    {
        private string ExtrairNfseFormatoCyreren(dynamic nfse, Empresa empresa, DadosDaEmpresa dadosDaEmpresa, List<EtapaFaturamento> etapasDeServico)
        {
            if (nfse == null || (string)nfse["Cabecalho"]["cStatusNFSe"] != "F") // Apenas NFS-Es ativas
                return "";

            string codigoOS = (string)nfse["OrdemServico"]["nCodigoOS"];
            // The order is found by nCodigoOS; its items, seller code and stage drive the rest.
            OrdemServico os = dadosDaEmpresa.OrdensDeServico.ConsultarOS(codigoOS);

            if (os == null || os.itens == null)
                return "";

            string codigoDoCliente = (string)nfse["Cabecalho"]["nCodigoCliente"];
            Cliente cliente = dadosDaEmpresa.Clientes.ConsultarCliente(codigoDoCliente);

            Vendedor vendedor = dadosDaEmpresa.Vendedores.ConsultarVendedor(os.codigoVendedor);

            // A missing client does not skip the invoice: the placeholder keeps the invoice's
            // client code with a zero CNPJ and empty contact fields.
            if (cliente == null)
            {
                cliente = new Cliente
                {
                    codigoCliente = (string)nfse["Cabecalho"]["nCodigoCliente"],
                    nomeFantasia = "Cliente não encontrado",
                    cnpjCpf = "00.000.000/0000-00",
                    cep = "",
                    ddd1 = "",
                    telefone1 = "",
                    endereco = "",
                    numero = "",
                    bairro = "",
                    email = ""
                };
            }

            string numero = (string)nfse["Cabecalho"]["nNumeroNFSe"];
            string empresaNome = empresa.Nome;
            string uf = cliente.estado;
            // Left caps the city at 50 characters and turns null into an empty string.
            string cidade = cliente.cidade.Left(50);
            string situacao = "OS Faturada";
            string gerente = "";
            string vendedorNome = vendedor != null ? vendedor.nome : "Vendedor não informado";
            string canal = "";
            string segmento = "Faturado";
            string clienteNomeFantasia = cliente.nomeFantasia.Left(50);

            // The emission date is read in pt-BR culture, so a day-first text is expected.
            DateTime dataEmissao = Convert.ToDateTime((string)nfse["Emissao"]["cDataEmissao"], CultureInfo.GetCultureInfo("pt-BR"));
            // Only numero is capped, at 150 characters; address and district pass whole.
            string endereco = $"{cliente.endereco}, {cliente.bairro}, {cliente.numero.Left(150)}";
            string cep = cliente.cep;
            string telefones = cliente.GetTelefones();
            string email = cliente.email.Left(100);
            string cnpjParteInicial = cliente?.GetCNPJParteInicial() ?? "00000000";
            string cnpjParteFinal = cliente?.GetCNPJParteFinal() ?? "0000";
            // The order's stage code picks its description from the service stages; no match gives
            // an empty text.
            string etapaFaturar = etapasDeServico.FirstOrDefault(e => e.Codigo == os.etapa)?.Descricao ?? "";

            // Criar um StringBuilder para construir a string concatenada
            StringBuilder stringBuilder = new StringBuilder();

            // Adicionando as propriedades à string formatada
            foreach (var itemServico in os.itens)
            {
                var descricaoItem = itemServico?.descricao ?? "Descrição do serviço não informada";
                var quantidadeItem = itemServico?.quantidade ?? 0;
                // Item total is unit price times quantity less discount, e.g. 50 × 3 − 10 = 140; a
                // null item gives 0 with a placeholder description.
                var valorTotalItem = itemServico == null ? 0 : itemServico.valorUnitario * itemServico.quantidade - itemServico.valorDesconto; 
                var valorFreteItem = 0;
                // Freight is always zero for services, so the base equals the item total.
                var baseIcmsItem = valorTotalItem - valorFreteItem;

                // Product columns are left empty apart from "Serviço", and both value arguments
                // carry the item total.
                var registro = new Registro(numero, empresaNome, uf, cidade, situacao, gerente, vendedorNome, canal, segmento, "Serviço", "", "", "", descricaoItem, clienteNomeFantasia, dataEmissao, valorTotalItem, baseIcmsItem, quantidadeItem, new CNPJ(cnpjParteInicial, cnpjParteFinal), endereco, cep, telefones, email, "", "", "", "", "", etapaFaturar);

                // Convertendo a instância da classe Registro para uma string e adicionando ao StringBuilder
                stringBuilder.AppendLine(registro.ConvertToText());
            }

            // Convertendo o StringBuilder para uma única string
            return stringBuilder.ToString();
        }
    }
}
