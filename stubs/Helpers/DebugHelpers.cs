/*
 * Stand-in for the maker's Salescope.Helpers library, which no package registry serves: tells
 * whether this is a Debug build.
 */
namespace Salescope.Helpers
{
    public static class DebugHelpers
    {
        public static bool IfDebug()
        {
#if DEBUG
            return true;
#else
            return false;
#endif
        }
    }
}
