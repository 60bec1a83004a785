/*
 * Holds one service item as mutable text and price fields, with no conversion logic.
 */
namespace FenvilorImportador.Models;

public record ServicoItem
{
    public string codigoServicoMunicipal { get; set; } = string.Empty;

    public string descricao { get; set; } = string.Empty;

    public decimal precoUnitario { get; set; }

    public string codigoEmpresa { get; set; } = string.Empty;
}
