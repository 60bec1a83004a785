namespace FenvilorImportador.Helpers;

public static class StringExtensions
{
    /// <summary>
    /// No máximo os n primeiros caracteres; null vira texto vazio.
    /// </summary>
    public static string Left(this string? valor, int n)
    {
        valor ??= string.Empty;
        return valor.Length <= n ? valor : valor[..n];
    }

    /// <summary>
    /// No máximo os n últimos caracteres; null vira texto vazio.
    /// </summary>
    public static string Right(this string? valor, int n)
    {
        valor ??= string.Empty;
        return valor.Length <= n ? valor : valor[^n..];
    }

    /// <summary>
    /// Remove o que quebraria uma linha do CSV: ponto e vírgula, quebras de linha e tabulações.
    /// </summary>
    public static string RemoveJunk(this string? valor) =>
        string.Concat((valor ?? string.Empty).Where(c => c is not (';' or '\r' or '\n' or '\t')));

    public static string RemoveFirstZeros(this string valor) => valor.TrimStart('0');
}
