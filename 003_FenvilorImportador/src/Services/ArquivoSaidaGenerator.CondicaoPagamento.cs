using Fenvilor.CondPag;
using Fenvilor.Core;
using FenvilorImportador.Models;
using Newtonsoft.Json.Linq;
using Serilog;

namespace FenvilorImportador.Services;

public partial class ArquivoSaidaGenerator
{
    // Condição de pagamento da nota, no formato de CondicaoPagamento.ToString(); "" quando a nota não tem
    private static string ExtrairCondicaoPagamento(dynamic notaFiscal, DadosDaEmpresa dadosDaEmpresa, Pedido? pedido)
    {
        JToken? condicaoPagamento = notaFiscal["condicaoPagamento"];
        if (condicaoPagamento is not JObject)
            return "";

        return CondicaoPagamento.FromDTO(condicaoPagamento.ToObject<CondicaoPagamentoDTO>()!).ToString();
    }

    // As linhas não vazias de um texto montado pelos extratores de nota
    private static IEnumerable<string> Linhas(string? texto) =>
        (texto ?? "").Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries);
}
