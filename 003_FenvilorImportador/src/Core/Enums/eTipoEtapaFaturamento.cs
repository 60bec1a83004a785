namespace FenvilorImportador.Core.Enums;

/// <summary>
/// Código de operação da lista de etapas de faturamento do ERP.
/// </summary>
public enum eTipoEtapaFaturamento
{
    VendaProduto = 11,
    VendaServico = 50,
}
