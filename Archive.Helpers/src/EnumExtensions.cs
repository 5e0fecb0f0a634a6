/*
 * Reads the [Description] text of an enum value; a value without one gives its name.
 */
using System.ComponentModel;
using System.Reflection;

namespace Archive.Helpers;

public static class EnumExtensions
{
    public static string GetDescription(this Enum value)
    {
        var name = value.ToString();
        var field = value.GetType().GetField(name);
        return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
    }
}
