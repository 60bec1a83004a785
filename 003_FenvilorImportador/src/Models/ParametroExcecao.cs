/*
 * Pairs a company name with a parameter value; both strings start empty, and the parameterless
 * constructor leaves them that way.
 */
namespace FenvilorImportador.Models
{
    public class ParametroExcecao
    {
        public string NomeEmpresa { get; set; } = string.Empty;
        public string ValorParametro { get; set; } = string.Empty;

        public ParametroExcecao(){}
        public ParametroExcecao(string nomeEmpresa, string valorParametro) 
        {
            NomeEmpresa = nomeEmpresa;
            ValorParametro = valorParametro;
        }
    }
}
