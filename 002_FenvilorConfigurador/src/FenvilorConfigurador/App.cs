/*
 * Starts the configurator: creates the log as Serilog's Log.Logger and opens the main window. When
 * the settings cannot be read, the failure is logged and shown, and the program ends.
 */
using FenvilorConfigurador.Helpers;
using FenvilorConfigurador.Views;
using Serilog;
using System.Windows;

namespace FenvilorConfigurador
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Log.Logger = LogFactory.CreateLog();

            try
            {
                new MainWindow().Show();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Erro ao abrir as configurações");
                MessageBox.Show($"Não foi possível ler as configurações.\n\n{ex.Message}", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Log.CloseAndFlush();
            base.OnExit(e);
        }
    }
}
