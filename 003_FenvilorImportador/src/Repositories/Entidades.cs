/*
 * Holds two lookup tables, vendedores keyed by a long and produtos keyed by a string, both
 * required.
 */
using System.Collections.Generic;
using FenvilorImportador.Models;

namespace FenvilorImportador.Repositories
{
    public class Entidades {
        public required Dictionary<long, Vendedor> Vendedores { get; set; }
        public required Dictionary<string, Produto> Produtos { get; set; }
    }
}
