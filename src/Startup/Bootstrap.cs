// Stand-in for the start-up hook that every static constructor touches first; nothing in the
// code says what else it does, so it does nothing more.
namespace Startup
{
    internal static class Bootstrap
    {
        internal static void Touch()
        {
        }
    }
}
