/*
 * One-line console progress bar. Report takes a fraction from 0 to 1 and redraws the bar only when
 * the whole percentage changes. In a terminal the bar is drawn again on its own line, leaving the
 * cursor on the line below it; with redirected output each new percentage is a new line.
 */
namespace FenvilorImportador.Helpers;

public class ProgressBar : IDisposable, IProgress<double>
{
    private const int Largura = 40;
    private readonly object _trava = new();
    private int _percentual = -1;
    private int? _linha;
    private bool _encerrada;

    public void Report(double valor)
    {
        var percentual = (int)(Math.Clamp(valor, 0, 1) * 100);
        lock (_trava)
        {
            if (_encerrada || percentual == _percentual)
                return;

            _percentual = percentual;
            var preenchido = percentual * Largura / 100;
            var texto = $"[{new string('#', preenchido)}{new string('-', Largura - preenchido)}] {percentual,3}%";

            if (!Console.IsOutputRedirected && _linha != null)
                Console.SetCursorPosition(0, _linha.Value);

            Console.WriteLine(texto);

            if (!Console.IsOutputRedirected)
                _linha = Console.CursorTop - 1;
        }
    }

    /// <summary>
    /// Relatórios que chegarem depois do fim não redesenham a barra.
    /// </summary>
    public void Dispose()
    {
        lock (_trava)
            _encerrada = true;
    }
}
