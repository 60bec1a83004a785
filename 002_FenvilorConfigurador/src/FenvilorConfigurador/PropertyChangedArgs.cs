using System.CodeDom.Compiler;
using System.Diagnostics;

namespace FenvilorConfigurador
{
    [GeneratedCode("PropertyChanged.Fody", "4.1.0.0"), DebuggerNonUserCode]
    internal static class PropertyChangedArgs
    {
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs AbaterDescontos = new(nameof(AbaterDescontos));
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs AbaterImpostos = new(nameof(AbaterImpostos));
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs ApiKey = new(nameof(ApiKey));
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs ApiSecret = new(nameof(ApiSecret));
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs ArquivoSaida = new(nameof(ArquivoSaida));
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs DataFinal = new(nameof(DataFinal));
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs DataInicial = new(nameof(DataInicial));
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs EmpresaExistente = new(nameof(EmpresaExistente));
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs Empresas = new(nameof(Empresas));
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs ExcecaoCFOPSelecionada = new(nameof(ExcecaoCFOPSelecionada));
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs ExcecoesCFOP = new(nameof(ExcecoesCFOP));
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs ExcecoesNF = new(nameof(ExcecoesNF));
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs ExcecoesNFS = new(nameof(ExcecoesNFS));
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs ExcluirEmpresa = new(nameof(ExcluirEmpresa));
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs ImportarNotas = new(nameof(ImportarNotas));
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs ImportarNotasServico = new(nameof(ImportarNotasServico));
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs ImportarPedidosEmAberto = new(nameof(ImportarPedidosEmAberto));
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs IncluirFrete = new(nameof(IncluirFrete));
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs Nome = new(nameof(Nome));
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs RestricaoCFOP = new(nameof(RestricaoCFOP));
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs RestricaoCFOPsSelecionada = new(nameof(RestricaoCFOPsSelecionada));
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs Retorno = new(nameof(Retorno));
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs TipoImportacaoCFOP = new(nameof(TipoImportacaoCFOP));
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs TituloEmpresas = new(nameof(TituloEmpresas));
        internal static readonly global::System.ComponentModel.PropertyChangedEventArgs TodasCFOPsSelecionada = new(nameof(TodasCFOPsSelecionada));
    }
}
