/*
 * Marks options that check themselves, returning Unit on success or an error message.
 */
using NortaVio.Archive.Base;

namespace Archive.Configuration.Options
{
    public interface IValidatableOptions
    {
        Result<Unit, string> Validate();
    }
}
