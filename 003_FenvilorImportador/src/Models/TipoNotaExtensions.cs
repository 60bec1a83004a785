/*
 * Maps each supported note type to its display label; any other value, such as an undefined
 * integer cast to eTipoNota, throws ArgumentException naming the tipoNota parameter.
 */
using System;

namespace FenvilorImportador.Models;

public static class TipoNotaExtensions
{
    public static string GetDescricao(this eTipoNota tipoNota)
    {
        switch (tipoNota)
        {
            case eTipoNota.Venda:
                return "Venda";
            case eTipoNota.Remessa:
                return "Remessa";
            case eTipoNota.NotaImportada:
                return "Nota Importada";
            default:
                throw new ArgumentException("Tipo de nota não suportada", nameof(tipoNota));
        }
    }
}
