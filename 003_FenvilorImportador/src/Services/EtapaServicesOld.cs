/*
 * Maps a stage code from "10" to "60" to a fixed description. Any other code, null included,
 * returns "NÃO DISPONÍVEL".
 */
namespace FenvilorImportador.Services;

public static class EtapaServicesOld
{
    public static string GetDescricaoEtapa(string codEtapa)
    {
        const string def_desc = "NÃO DISPONÍVEL";
        return codEtapa switch
        {
            "10" => "Primeira coluna",
            "20" => "Segunda coluna",
            "30" => "Terceira coluna",
            "40" => "Quarta coluna",
            "50" => "Faturar",
            "60" => "Faturado",
            _ => def_desc,
        };
    }
}
