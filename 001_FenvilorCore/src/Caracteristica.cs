/*
 * Carries a single integer code, stored as the values of Empresa.Caracteristicas.
 */
namespace Fenvilor.Core
{
    public class Caracteristica
    {
        public Int32 nCodCaract {get;set;}
    }
}
