namespace FenvilorImportador.Models;

/// <summary>
/// Operação do pedido enviada ao ERP como opPedido; as devoluções usam 13.
/// </summary>
public enum eTipoNota
{
    NotaImportada = 0,
    Venda = 11,
    Remessa = 12,
}
