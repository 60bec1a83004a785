/*
 * Holds one service item as mutable text and price fields, with no conversion logic.
 */
namespace FenvilorImportador.Models;

public record ServicoItem
{
    public ServicoItem() { }

    /// <summary>
    /// Copy constructor behind with-expressions; it copies all four properties.
    /// </summary>
    protected ServicoItem(ServicoItem original)
    {
        codigoServicoMuncipal = original.codigoServicoMuncipal;
        descricao = original.descricao;
        precoUnitario = original.precoUnitario;
        codigoEmpresa = original.codigoEmpresa;
    }

    public string codigoServicoMuncipal { get; set; } = string.Empty;

    public string descricao { get; set; } = string.Empty;

    public decimal precoUnitario { get; set; }

    public string codigoEmpresa { get; set; } = string.Empty;
}
