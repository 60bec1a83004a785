namespace Fenvilor.CondPag;

/// <summary>
/// Condição de pagamento como o ERP a envia.
/// </summary>
public record CondicaoPagamentoDTO
{
    public string? cCodIntCondPag { get; set; }
    public string cCodigo { get; set; } = string.Empty;
    public string? cDescricao { get; set; }
    public string? cDesCondPag { get; set; }
    public string cSimples { get; set; } = string.Empty;
    public int nNrParcelas { get; set; }
}
