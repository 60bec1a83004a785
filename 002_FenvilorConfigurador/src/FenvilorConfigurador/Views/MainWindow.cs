/*
 * Main window: loads config-importador.json through Preferencias, lists its companies and shows the
 * import options. Companies are added and edited through EmpresaView; Salvar writes the options and
 * the companies back to the same file. The window is its own binding source, and each property
 * setter skips unchanged values and raises PropertyChanged with a shared args instance.
 */
#pragma warning disable CS8618
using Fenvilor.Core;
using FenvilorConfigurador.Helpers;
using Serilog;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace FenvilorConfigurador.Views
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Read once in the constructor and written back by Salvar_Click, which copies the window's
        /// values into it before calling Salvar; it is never replaced while the window is open.
        /// </summary>
        readonly Preferencias preferencias;

        /// <summary>
        /// Starts as an empty collection, so the first assignment through Empresas can detach the
        /// handler from a real instance rather than from null.
        /// </summary>
        ObservableCollection<Empresa> empresas = [];
        public ObservableCollection<Empresa> Empresas
        {
            get => empresas;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check:
                // assigning the same instance again raises nothing and keeps the handler attached
                // only once.
                if (Equals(empresas, value))
                    return;

                // The handler moves from the old list to the new one; otherwise adds and removes
                // in the new list would not refresh TituloEmpresas, and the old list would still
                // raise it.
                empresas.CollectionChanged -= Empresas_CollectionChanged;
                empresas = value;
                empresas.CollectionChanged += Empresas_CollectionChanged;
                RaisePropertyChanged(PropertyChangedArgs.Empresas);
                // A new list can have a different count, so the title is announced with it.
                RaisePropertyChanged(PropertyChangedArgs.TituloEmpresas);
            }
        }

        /// <summary>
        /// Has no backing field; it is announced whenever the list or its count changes.
        /// </summary>
        public string TituloEmpresas => $"Empresas ({Empresas.Count})";

        bool importarNotas;
        /// <summary>
        /// This setter and the other flag setters below return early on an equal value, so a
        /// binding that writes back what it just read raises no extra notification.
        /// </summary>
        public bool ImportarNotas
        {
            get => importarNotas;
            set
            {
                if (importarNotas == value)
                    return;

                importarNotas = value;
                RaisePropertyChanged(PropertyChangedArgs.ImportarNotas);
            }
        }

        bool importarNotasServico;
        public bool ImportarNotasServico
        {
            get => importarNotasServico;
            set
            {
                if (importarNotasServico == value)
                    return;

                importarNotasServico = value;
                RaisePropertyChanged(PropertyChangedArgs.ImportarNotasServico);
            }
        }

        bool importarPedidosEmAberto;
        public bool ImportarPedidosEmAberto
        {
            get => importarPedidosEmAberto;
            set
            {
                if (importarPedidosEmAberto == value)
                    return;

                importarPedidosEmAberto = value;
                RaisePropertyChanged(PropertyChangedArgs.ImportarPedidosEmAberto);
            }
        }

        bool incluirFrete;
        public bool IncluirFrete
        {
            get => incluirFrete;
            set
            {
                if (incluirFrete == value)
                    return;

                incluirFrete = value;
                RaisePropertyChanged(PropertyChangedArgs.IncluirFrete);
            }
        }

        bool abaterImpostos;
        public bool AbaterImpostos
        {
            get => abaterImpostos;
            set
            {
                if (abaterImpostos == value)
                    return;

                abaterImpostos = value;
                RaisePropertyChanged(PropertyChangedArgs.AbaterImpostos);
            }
        }

        bool abaterDescontos;
        public bool AbaterDescontos
        {
            get => abaterDescontos;
            set
            {
                if (abaterDescontos == value)
                    return;

                abaterDescontos = value;
                RaisePropertyChanged(PropertyChangedArgs.AbaterDescontos);
            }
        }

        string arquivoSaida = string.Empty;
        public string ArquivoSaida
        {
            get => arquivoSaida;
            set
            {
                // string.Equals is ordinal and case-sensitive here: "A" to "a" counts as a change,
                // and null differs from an empty string.
                if (string.Equals(arquivoSaida, value))
                    return;

                arquivoSaida = value;
                RaisePropertyChanged(PropertyChangedArgs.ArquivoSaida);
            }
        }

        /// <summary>
        /// The setters in the constructor run before InitializeComponent, when no binding has
        /// subscribed yet.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The settings are read before InitializeComponent, so the bindings created there pick up
        /// the filled properties; a read failure propagates to App.
        /// </summary>
        public MainWindow()
        {
            preferencias = Preferencias.GetPreferencias();
            // The list is copied into a new collection, so additions and removals in the window
            // reach preferencias.Empresas only when Salvar_Click assigns it; going through the
            // setter also attaches CollectionChanged.
            Empresas = new ObservableCollection<Empresa>(preferencias.Empresas);
            ImportarNotas = preferencias.Parametros.UtilizaNFVenda;
            ImportarNotasServico = preferencias.Parametros.UtilizaNFServico;
            ImportarPedidosEmAberto = preferencias.Parametros.UtilizaPedidosEmAberto;
            IncluirFrete = preferencias.Parametros.UtilizaValorFrete;
            AbaterImpostos = preferencias.Parametros.AbateImpostos;
            AbaterDescontos = preferencias.Parametros.UtilizaDescontoPedido;
            ArquivoSaida = preferencias.Parametros.ArquivoSaida;
            InitializeComponent();
        }

        void AdicionarEmpresa_Click(object sender, RoutedEventArgs e)
        {
            // An EmpresaView built without a company serves for a new entry; ShowDialog blocks
            // until it closes.
            var view = new EmpresaView { Owner = this };
            view.ShowDialog();

            // A null Retorno adds nothing; otherwise Add fires CollectionChanged and the title
            // count rises by one.
            if (view.Retorno != null)
                Empresas.Add(view.Retorno);
        }

        /// <summary>
        /// A confirmed deletion removes the company; a saved one replaces it in place, keeping the
        /// Caracteristicas that the dialog does not edit.
        /// </summary>
        void EditarEmpresa_Click(object sender, RoutedEventArgs e)
        {
            if (ListaEmpresas.SelectedItem is not Empresa empresa)
                return;

            var view = new EmpresaView(empresa) { Owner = this };
            view.ShowDialog();

            if (view.ExcluirEmpresa)
            {
                Empresas.Remove(empresa);
                return;
            }

            // The position is found by reference, so another entry with equal values is not taken
            // for the edited one; a null index or a null Retorno leaves the list unchanged.
            var indice = Empresas.IndexOf(x => ReferenceEquals(x, empresa));
            if (view.Retorno == null || indice == null)
                return;

            view.Retorno.Caracteristicas = empresa.Caracteristicas;
            // Assigning by index replaces the item in place, so count and order stay the same.
            Empresas[indice.Value] = view.Retorno;
        }

        void Salvar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ToList takes a snapshot; later edits in the window do not change the saved list
                // until the next save.
                preferencias.Empresas = Empresas.ToList();
                preferencias.Parametros.UtilizaNFVenda = ImportarNotas;
                preferencias.Parametros.UtilizaNFServico = ImportarNotasServico;
                preferencias.Parametros.UtilizaPedidosEmAberto = ImportarPedidosEmAberto;
                preferencias.Parametros.UtilizaValorFrete = IncluirFrete;
                preferencias.Parametros.AbateImpostos = AbaterImpostos;
                preferencias.Parametros.UtilizaDescontoPedido = AbaterDescontos;
                // Only the output path is trimmed; the value shown in the window keeps its spaces.
                preferencias.Parametros.ArquivoSaida = ArquivoSaida.Trim();
                // Any exception in this block, the write included, is logged and shown as a
                // warning; the window stays open with its values, and fields already copied into
                // preferencias keep their new values.
                preferencias.Salvar();

                MessageBox.Show("Configurações salvas.", "Salvar", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Erro ao salvar as configurações");
                MessageBox.Show($"Não foi possível salvar as configurações.\n\n{ex.Message}", "Erro ao salvar", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Fires on every add, remove or replace, so the title is re-read even when the count is
        /// unchanged.
        /// </summary>
        void Empresas_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) =>
            RaisePropertyChanged(PropertyChangedArgs.TituloEmpresas);

        /// <summary>
        /// Does nothing while no handler is attached.
        /// </summary>
        protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs) =>
            PropertyChanged?.Invoke(this, eventArgs);
    }
}
#pragma warning restore CS8618
