/*
 * Lets generic code read a type's configuration section name statically.
 */
namespace Archive.Configuration.Options
{
    public interface IOptionsWithSection
    {
        static abstract string SectionName { get; }
    }
}
