/*
 * Flattens one company's stage registrations into a single list, converting each stage with
 * EtapaFaturamento.FromDTO and its parent's cCodOperacao. A null repository result gives an empty
 * list.
 */
using Fenvilor.Core;
using FenvilorImportador.Models;
using FenvilorImportador.Repositories;
using Serilog;

namespace FenvilorImportador.Services;

public static class EtapaFaturamentoService
{
    public static async Task<List<EtapaFaturamento>> GetAll(Empresa empresa, ILogger log)
    {
        var etapasCadastro = await EtapaRepository.GetAllAsync(empresa, log);

        if (etapasCadastro == null) return [];

        return etapasCadastro.Select(e =>
        {
            var codigoCadastroTipo = e.cCodOperacao;

            return e.etapas.Select(d =>
            {
                return EtapaFaturamento.FromDTO(d, codigoCadastroTipo);
            });
        }).SelectMany(e => e).ToList();
    }
}
