/*
 * Builds billing-stage records from transfer objects. FromDTO trims the text fields and reads the
 * inactive flag from a letter code. It parses the stage type from a numeric string passed
 * separately from the DTO.
 */
using FenvilorImportador.Core.Enums;
using FenvilorImportador.DTO;

namespace FenvilorImportador.Models;

public record EtapaFaturamento
{
    public string Codigo { get; set; } = string.Empty;
    public string DescricaoPadrao { get; set; } = string.Empty;
    public string Descricao { get; set; } = string.Empty;
    public bool Inativo { get; set; }

    /// <summary>
    /// 10 - Cadastro de Clientes, 20 - Cadastro de Fornecedores , 30 - Tipos de Documentos ,Tipos de Serviços, 40 - Recebimentos / Pagamentos, 50 - Situação da OS, 60 - Situação da Conta  a Receber/Pagar, 80 - Situação do Projeto.
    /// </summary>
    public required eTipoEtapaFaturamento Tipo { get; init; }

    public static EtapaFaturamento FromDTO(EtapaDTO dto, string codigoCadastroTipo)
    {
        // Only S or s marks the stage inactive; any other value, including null, gives false.
        // int.Parse throws on a non-numeric type code, and a code such as "50" is cast to the enum
        // value 50.
        return new EtapaFaturamento
        {
            Codigo = dto.cCodigo.Trim(),
            DescricaoPadrao = dto.cDescrPadrao.Trim(),
            Descricao = dto.cDescricao.Trim(),
            Inativo = dto.cInativo == "S" || dto.cInativo == "s",
            Tipo = (eTipoEtapaFaturamento)int.Parse(codigoCadastroTipo),
        };
    }
}
