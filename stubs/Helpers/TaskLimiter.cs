/*
 * Stand-in for the maker's Cyreren.Helpers library, which no package registry serves: runs at most
 * maxConcurrency actions at once, and holds each slot for the given pause after its action ends,
 * before the next action may take it.
 */
namespace Cyreren.Helpers
{
    public class TaskLimiter
    {
        private readonly SemaphoreSlim _vagas;
        private readonly TimeSpan _pausa;

        public TaskLimiter(int maxConcurrency, TimeSpan pausa)
        {
            _vagas = new SemaphoreSlim(maxConcurrency, maxConcurrency);
            _pausa = pausa;
        }

        public async Task LimitAsync(Func<Task> acao)
        {
            await _vagas.WaitAsync();
            try
            {
                await acao();
            }
            finally
            {
                await Task.Delay(_pausa);
                _vagas.Release();
            }
        }
    }
}
