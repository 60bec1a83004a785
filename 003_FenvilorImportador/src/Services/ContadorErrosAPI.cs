namespace FenvilorImportador.Services;

/// <summary>
/// Quantas chamadas à API falharam nesta execução.
/// </summary>
public static class ContadorErrosAPI
{
    public static int Erros;
}
