/*
 * Dialog that edits one company's connection settings, either blank or pre-filled from an existing
 * Empresa, and returns the result through Retorno or a removal request through ExcluirEmpresa. The
 * window is its own binding source. Each property setter skips unchanged values and raises
 * PropertyChanged with a shared args instance so the bound controls refresh. The CFOP mode lives
 * in one enum property, and three read-only flags derived from it drive the radio buttons and
 * enable their text boxes. Saving runs Valida, asks for confirmation, then splits the
 * comma-separated text fields into trimmed lists; deletion is offered only for an existing
 * company.
 */
#pragma warning disable CS8618
using Fenvilor.Core;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace FenvilorConfigurador.Views
{
    public partial class EmpresaView : Window, INotifyPropertyChanged
    {
        bool empresaExistente;
        /// <summary>
        /// Set only by the constructor that takes an Empresa; it makes the Excluir button visible
        /// and lets Excluir_Click go ahead.
        /// </summary>
        public bool EmpresaExistente
        {
            get => empresaExistente;
            private set
            {
                if (empresaExistente == value)
                    return;

                empresaExistente = value;
                RaisePropertyChanged(PropertyChangedArgs.EmpresaExistente);
            }
        }

        bool excluirEmpresa;
        /// <summary>
        /// Becomes true only after the user confirms deletion, and the window then closes with
        /// Retorno left unset.
        /// </summary>
        public bool ExcluirEmpresa
        {
            get => excluirEmpresa;
            private set
            {
                if (excluirEmpresa == value)
                    return;

                excluirEmpresa = value;
                RaisePropertyChanged(PropertyChangedArgs.ExcluirEmpresa);
            }
        }

        string nome = string.Empty;
        public string Nome
        {
            get => nome;
            set
            {
                if (string.Equals(nome, value))
                    return;

                nome = value;
                RaisePropertyChanged(PropertyChangedArgs.Nome);
            }
        }

        string apiKey = string.Empty;
        public string ApiKey
        {
            get => apiKey;
            set
            {
                if (string.Equals(apiKey, value))
                    return;

                apiKey = value;
                RaisePropertyChanged(PropertyChangedArgs.ApiKey);
            }
        }

        string apiSecret = string.Empty;
        public string ApiSecret
        {
            get => apiSecret;
            set
            {
                if (string.Equals(apiSecret, value))
                    return;

                apiSecret = value;
                RaisePropertyChanged(PropertyChangedArgs.ApiSecret);
            }
        }

        DateTime? dataInicial;
        /// <summary>
        /// Null means no start bound; Valida checks order and the 1990 floor only for dates that
        /// are set.
        /// </summary>
        public DateTime? DataInicial
        {
            get => dataInicial;
            set
            {
                if (dataInicial == value)
                    return;

                dataInicial = value;
                RaisePropertyChanged(PropertyChangedArgs.DataInicial);
            }
        }

        DateTime? dataFinal;
        public DateTime? DataFinal
        {
            get => dataFinal;
            set
            {
                if (dataFinal == value)
                    return;

                dataFinal = value;
                RaisePropertyChanged(PropertyChangedArgs.DataFinal);
            }
        }

        eTipoImportacaoCFOP tipoImportacaoCfop;
        public eTipoImportacaoCFOP TipoImportacaoCFOP
        {
            get => tipoImportacaoCfop;

            set
            {
                if (tipoImportacaoCfop == value)
                    return;

                tipoImportacaoCfop = value;
                // The three flag properties have no backing field, so they must be announced here
                // for the one-way radio bindings and the IsEnabled of the CFOP text boxes to
                // follow a mode change.
                RaisePropertyChanged(PropertyChangedArgs.TodasCFOPsSelecionada);
                RaisePropertyChanged(PropertyChangedArgs.ExcecaoCFOPSelecionada);
                RaisePropertyChanged(PropertyChangedArgs.RestricaoCFOPsSelecionada);
                RaisePropertyChanged(PropertyChangedArgs.TipoImportacaoCFOP);
            }
        }

        /// <summary>
        /// Exactly one of these flags is true for each defined mode; the radio buttons' IsChecked
        /// and the CFOP text boxes' IsEnabled bind to them.
        /// </summary>
        public bool TodasCFOPsSelecionada => TipoImportacaoCFOP == eTipoImportacaoCFOP.Todos;
        public bool ExcecaoCFOPSelecionada => TipoImportacaoCFOP == eTipoImportacaoCFOP.Excecao;
        public bool RestricaoCFOPsSelecionada => TipoImportacaoCFOP == eTipoImportacaoCFOP.Restricao;

        string excecoesCfop = string.Empty;
        /// <summary>
        /// Holds comma-separated text as typed; it is split into a list only when saving.
        /// </summary>
        public string ExcecoesCFOP
        {
            get => excecoesCfop;
            set
            {
                if (string.Equals(excecoesCfop, value))
                    return;

                excecoesCfop = value;
                RaisePropertyChanged(PropertyChangedArgs.ExcecoesCFOP);
            }
        }

        string restricaoCfop = string.Empty;
        public string RestricaoCFOP
        {
            get => restricaoCfop;
            set
            {
                if (string.Equals(restricaoCfop, value))
                    return;

                restricaoCfop = value;
                RaisePropertyChanged(PropertyChangedArgs.RestricaoCFOP);
            }
        }

        string excecoesNf = string.Empty;
        public string ExcecoesNF
        {
            get => excecoesNf;
            set
            {
                if (string.Equals(excecoesNf, value))
                    return;

                excecoesNf = value;
                RaisePropertyChanged(PropertyChangedArgs.ExcecoesNF);
            }
        }

        string excecoesNfs = string.Empty;
        public string ExcecoesNFS
        {
            get => excecoesNfs;
            set
            {
                if (string.Equals(excecoesNfs, value))
                    return;

                excecoesNfs = value;
                RaisePropertyChanged(PropertyChangedArgs.ExcecoesNFS);
            }
        }

        Empresa retorno;
        /// <summary>
        /// Stays null until a save passes both validation and confirmation, so a dialog closed any
        /// other way leaves it unset.
        /// </summary>
        public Empresa Retorno
        {
            get => retorno;
            private set
            {
                if (Equals(retorno, value))
                    return;

                retorno = value;
                RaisePropertyChanged(PropertyChangedArgs.Retorno);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public EmpresaView() => InitializeComponent();

        public EmpresaView(Empresa empresa)
        {
            EmpresaExistente = true;
            // The values are loaded before InitializeComponent, so the bindings created there pick
            // up the filled properties.
            CarregaEmpresa(empresa);
            InitializeComponent();
        }

        void Salvar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Valida throws on the first problem; the catch below shows its message and the
                // dialog stays open for correction.
                Valida();

                if (MessageBox.Show("Deseja salvar a empresa?", "Salvar", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;

                // Text for a CFOP mode that is not in use is discarded, so only the active mode's
                // list carries codes; the cleared boxes update through their bindings.
                if (TipoImportacaoCFOP != eTipoImportacaoCFOP.Excecao)
                    ExcecoesCFOP = string.Empty;

                if (TipoImportacaoCFOP != eTipoImportacaoCFOP.Restricao)
                    RestricaoCFOP = string.Empty;

                // Each comma field becomes a trimmed list, e.g. " 5102, 5405 " gives ["5102",
                // "5405"]; an empty field gives a list holding one empty string, which
                // GetTipoImportacaoCfop ignores on reload.
                Retorno = new Empresa
                {
                    Nome = Nome.Trim(),
                    ApiKey = ApiKey.Trim(),
                    ApiSecret = ApiSecret.Trim(),
                    DataInicial = DataInicial,
                    DataFinal = DataFinal,
                    CfopIgnorar = ExcecoesCFOP.Split(",").Select(x => x.Trim()).ToList(),
                    CfopExclusivo = RestricaoCFOP.Split(",").Select(x => x.Trim()).ToList(),
                    NfIgnorar = ExcecoesNF.Split(",").Select(x => x.Trim()).ToList(),
                    NfseIgnorar = ExcecoesNFS.Split(",").Select(x => x.Trim()).ToList(),
                };

                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Não foi possível salvar as configurações.\n\n{ex.Message}", "Erro ao salvar", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        void CarregaEmpresa(Empresa empresa)
        {
            Nome = empresa.Nome;
            ApiKey = empresa.ApiKey;
            ApiSecret = empresa.ApiSecret;
            DataInicial = empresa.DataInicial;
            DataFinal = empresa.DataFinal;
            TipoImportacaoCFOP = GetTipoImportacaoCfop(empresa);
            ExcecoesCFOP = string.Join(", ", empresa.CfopIgnorar);
            RestricaoCFOP = string.Join(", ", empresa.CfopExclusivo);
            ExcecoesNF = string.Join(", ", empresa.NfIgnorar);
            ExcecoesNFS = string.Join(", ", empresa.NfseIgnorar);

            eTipoImportacaoCFOP GetTipoImportacaoCfop(Empresa empresa)
            {
                if (empresa.CfopIgnorar.Any(x => !string.IsNullOrEmpty(x)))
                    return eTipoImportacaoCFOP.Excecao;

                if (empresa.CfopExclusivo.Any(x => !string.IsNullOrEmpty(x)))
                    return eTipoImportacaoCFOP.Restricao;

                return eTipoImportacaoCFOP.Todos;
            }
        }

        void Excluir_Click(object sender, RoutedEventArgs e)
        {
            // Guards against running for a new company even though the button is hidden then.
            if (!EmpresaExistente)
                return;

            if (MessageBox.Show("Deseja realmente excluir a empresa atual das configurações?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            ExcluirEmpresa = true;
            Close();
        }

        /// <summary>
        /// Each radio sets the mode only when it is the one now checked; the one-way IsChecked
        /// bindings then re-sync through the flag notifications.
        /// </summary>
        void TodasCFOPs_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is not RadioButton radio)
                return;

            if (!(radio.IsChecked ?? false))
                return;

            TipoImportacaoCFOP = eTipoImportacaoCFOP.Todos;
        }

        void ExcecaoCFOP_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is not RadioButton radio)
                return;

            if (!(radio.IsChecked ?? false))
                return;

            TipoImportacaoCFOP = eTipoImportacaoCFOP.Excecao;
        }

        void RestricaoCFOP_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is not RadioButton radio)
                return;

            if (!(radio.IsChecked ?? false))
                return;

            TipoImportacaoCFOP = eTipoImportacaoCFOP.Restricao;
        }

        /// <summary>
        /// Reuses the cached PropertyChangedArgs instances instead of creating new event args on
        /// every change.
        /// </summary>
        protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs) =>
            PropertyChanged?.Invoke(this, eventArgs);
    }

    public enum eTipoImportacaoCFOP
    {
        Todos,
        Excecao,
        Restricao,
    }

    public partial class EmpresaView
    {
        /// <summary>
        /// Counts characters after trimming, so " ab " (two characters left) fails while "abc"
        /// passes.
        /// </summary>
        bool TemTamanhoMinimo(string valor) => valor.Trim().Length >= 3;

        /// <summary>
        /// Checks run in this order and stop at the first failure, whose message Salvar_Click
        /// shows. Empty CFOP text for the chosen mode is rejected here, before Salvar_Click clears
        /// the inactive field.
        /// </summary>
        void Valida()
        {
            if (!TemTamanhoMinimo(Nome))
                throw new Exception("Digite um nome válido para a empresa.");

            if (!TemTamanhoMinimo(ApiKey))
                throw new Exception("Digite uma chave de API válida.");

            if (!TemTamanhoMinimo(ApiSecret))
                throw new Exception("Digite uma senha de API válida.");

            // The order of the range is enforced only when both ends are set; equal dates pass.
            if (DataInicial.HasValue && DataFinal.HasValue && DataFinal < DataInicial)
                throw new Exception("A data final deve ser maior que a data inicial.");

            if (TipoImportacaoCFOP == eTipoImportacaoCFOP.Excecao && string.IsNullOrWhiteSpace(ExcecoesCFOP))
                throw new Exception("Você selecionou a opção de excluir algumas CFOPs, porém não digitou nenhuma.");

            if (TipoImportacaoCFOP == eTipoImportacaoCFOP.Restricao && string.IsNullOrWhiteSpace(RestricaoCFOP))
                throw new Exception("Você selecionou a opção para importar algumas CFOPs, porém não digitou nenhuma.");

            if (DataInicial.HasValue && DataInicial.Value < new DateTime(1990, 1, 1))
                throw new Exception("A data inicial deve ser maior que 01/01/1990.");

            if (DataFinal.HasValue && DataFinal.Value < new DateTime(1990, 1, 1))
                throw new Exception("A data final deve ser maior que 01/01/1990.");
        }
    }
}
#pragma warning restore CS8618
