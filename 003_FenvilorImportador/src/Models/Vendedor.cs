/*
 * Immutable salesperson record whose code and name must both be set at creation.
 */
using System.Text.Json.Serialization;

namespace FenvilorImportador.Models;

public record Vendedor
{
    public required long codigoVendedor { get; init; }
    public required string nome { get; init; }
}
