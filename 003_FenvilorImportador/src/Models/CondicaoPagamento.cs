/*
 * Maps payment terms from their transfer object, or from a list request, into one record with a
 * code, a trimmed description, a simple flag and an instalment count. FromDTO prefers the internal
 * code and the detailed description, falling back when the code is null or the description blank.
 * FromRequest fills both code and description from the same field and leaves the other defaults.
 * ToString formats the result for display.
 */
using Fenvilor.CondPag;
using FenvilorImportador.DTO;

namespace FenvilorImportador.Models;

/// <summary>
///  https://app.fenvilor.com.br/api/v1/geral/condicaopagamento/#ConsultarCondPagCOD
///  "cCodIntCondPag": "00011",
///  "cCodParcelas": "000",
///  "cDesCondPag": "Paga Na Venda",
///  "cDescricao": " ",
///  "cEspecial": "N",
///  "cFaturaCartao": "N",
///  "cInterrompeFatLoja": "N",
///  "cInutilizada": "N",
///  "cMensagem": "",
///  "cOportunidade": "N",
/// </summary>
public record CondicaoPagamento
{
    /// <summary>
    /// Número de identificação da condição de pagamento.
    /// </summary>
    public required string Codigo { get; set; } = string.Empty;

    /// <summary>
    /// Descrição da condição de pagamento.
    /// </summary>
    public string Descricao { get; set; } = string.Empty;

    /// <summary>
    /// Condição de pagamento é simples (S) ou parcelado (N)
    /// </summary>
    public bool Simples { get; set; }

    /// <summary>
    /// Quantidade de Parcelas
    /// </summary>
    public int Parcelas { get; set; } = 1;

    /// <summary>
    /// Cria uma nova instância de <see cref="CondicaoPagamento" /> a partir de um <see cref="CondicaoPagamentoDTO" />.
    /// </summary>
    /// <param name="item">A instância de <see cref="CondicaoPagamentoDTO" />.</param>
    public static CondicaoPagamento FromDTO(CondicaoPagamentoDTO item)
    {
        // A blank cDescricao such as " " gives way to cDesCondPag. Simples is true only for an
        // uppercase S.
        // Parcelas takes the DTO count and replaces the default of 1.
        return new CondicaoPagamento
        {
            Codigo = item.cCodIntCondPag?.Trim() ?? item.cCodigo.Trim(),
            Descricao = (string.IsNullOrWhiteSpace(item.cDescricao) ? item.cDesCondPag ?? string.Empty : item.cDescricao).Trim(),
            Simples = item.cSimples == "S",
            Parcelas = item.nNrParcelas
        };
    }

    /// <summary>
    /// Converte um <see cref="ListarCondPagRequest" /> em um <see cref="CondicaoPagamento" />.
    /// </summary>
    /// <param name="request">A instância de ListarCondPagRequest.</param>
    public static CondicaoPagamento FromRequest(ListarCondPagRequest request)
    {
        // Simples stays false and Parcelas keeps its default of 1.
        return new CondicaoPagamento
        {
            Codigo = request.cDesCondPag.Trim(),
            Descricao = request.cDesCondPag.Trim(),
        };
    }

    public override string ToString()
    {
        // For example "00011 - Paga Na Venda - Simples"; a false flag prints Compostos.
        return $"{Codigo} - {Descricao} - {(Simples ? "Simples" : "Compostos")}";
    }
}
