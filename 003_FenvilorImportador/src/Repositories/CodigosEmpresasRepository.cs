/*
 * A list of ApiKey/Codigo pairs that looks up a company's code by its API key.
 */
using FenvilorImportador.Models;

namespace FenvilorImportador.Repositories;

public class CodigosEmpresasRepository : List<EmpresaCodigo>
{
    public string GetCodigo(string empresaApiKey)
    {
        // The first entry with a matching key wins, and no match gives an empty string.
        return this.FirstOrDefault(x => x.ApiKey == empresaApiKey)?.Codigo ?? "";
    }

    public string GetCodigo(Fenvilor.Core.Empresa empresa) => GetCodigo(empresa.ApiKey);
}

public class EmpresaCodigo
{
    public string ApiKey { get; set; } = string.Empty;
    public string Codigo { get; set; } = string.Empty;
}
