/*
 * Lets generic code read a type's options name without an instance.
 */
namespace Archive.Configuration.Options
{
    public interface IOptionsWithName
    {
        static abstract string Name { get; }
    }
}
