/*
 * Request body carrying a single cDesCondPag value, empty by default.
 */
namespace FenvilorImportador.DTO;

public record ListarCondPagRequest
{
    public string cDesCondPag { get; set; } = string.Empty;
}
