/*
 * Stand-in for the maker's Salescope.Helpers library, which no package registry serves: paces the
 * requests of a paging loop. Esperar returns once at most maxPorSegundo calls fall within the last
 * second and at least intervaloMinimoMs milliseconds have passed since the previous call.
 */
using System.Diagnostics;

namespace Salescope.Helpers
{
    public class TimerRequisicao
    {
        private readonly int _maxPorSegundo;
        private readonly TimeSpan _intervaloMinimo;
        private readonly Queue<TimeSpan> _chamadas = new();
        private readonly Stopwatch _relogio = Stopwatch.StartNew();

        public TimerRequisicao(int maxPorSegundo, int intervaloMinimoMs)
        {
            _maxPorSegundo = Math.Max(1, maxPorSegundo);
            _intervaloMinimo = TimeSpan.FromMilliseconds(intervaloMinimoMs);
        }

        public async Task Esperar()
        {
            var agora = _relogio.Elapsed;
            while (_chamadas.Count > 0 && agora - _chamadas.Peek() >= TimeSpan.FromSeconds(1))
                _chamadas.Dequeue();

            var espera = TimeSpan.Zero;
            if (_chamadas.Count > 0)
                espera = _chamadas.Last() + _intervaloMinimo - agora;
            if (_chamadas.Count >= _maxPorSegundo)
                espera = TimeSpan.FromTicks(Math.Max(espera.Ticks, (_chamadas.Peek() + TimeSpan.FromSeconds(1) - agora).Ticks));

            if (espera > TimeSpan.Zero)
                await Task.Delay(espera);

            _chamadas.Enqueue(_relogio.Elapsed);
            if (_chamadas.Count > _maxPorSegundo)
                _chamadas.Dequeue();
        }
    }
}
