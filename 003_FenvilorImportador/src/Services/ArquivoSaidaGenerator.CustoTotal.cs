/*
 * Total cost of an item: its nCMCUnitario unit cost times the quantity, or 0 when the product or
 * field is missing or cannot be parsed.
 */
using System.Globalization;
using System.Net.Http;
using Newtonsoft.Json;
using Serilog.Core;
using Salescope.Helpers;

namespace FenvilorImportador.Services;

public partial class ArquivoSaidaGenerator
{
    private static decimal GetCustoTotal(dynamic prod, decimal qtde)
    {
        if (prod == null) return 0;
        var nCMCUnitario = prod["nCMCUnitario"];
        if (nCMCUnitario == null) return 0;
        // "10.5" becomes "10,5", which pt-BR reads as 10.5.
        var strVal = ((string)nCMCUnitario).Replace(".", ",");
        if (decimal.TryParse(strVal, NumberStyles.Number, CultureInfo.GetCultureInfo("pt-BR"), out var cmc))
        {
            return cmc * qtde;
        }
        return 0;
    }
}
