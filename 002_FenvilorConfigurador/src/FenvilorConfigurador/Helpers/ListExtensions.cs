/*
 * Finds the zero-based position of the first element matching a predicate in one pass, returning
 * null rather than -1 when none match.
 */
namespace FenvilorConfigurador.Helpers
{
    public static class ListExtensions
    {
        public static int? IndexOf<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            var index = 0;

            foreach (var each in source)
            {
                if (predicate(each))
                    return index;

                ++index;
            }

            return null;
        }
    }
}
