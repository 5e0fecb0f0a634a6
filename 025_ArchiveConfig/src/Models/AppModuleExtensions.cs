/*
 * Tests whether every flag bit of the second AppModule value is also set in the first.
 */
namespace Archive.Config.Models
{
    internal static class AppModuleExtensions
    {
        public static bool IsSet(this AppModule module, AppModule other)
        {
            return (module & other) == other;
        }
    }
}
