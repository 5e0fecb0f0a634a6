/*
 * Base of objects compared by value: two instances of the same type are equal when their equality
 * components are equal in order.
 */
namespace NortaVio.Archive.Base;

public abstract class ValueObject
{
    protected abstract IEnumerable<object> GetEqualityComponents();

    public override bool Equals(object obj)
    {
        if (obj is null || obj.GetType() != GetType())
            return false;

        return GetEqualityComponents().SequenceEqual(((ValueObject)obj).GetEqualityComponents());
    }

    public override int GetHashCode()
    {
        var hash = new HashCode();
        foreach (var component in GetEqualityComponents())
            hash.Add(component);
        return hash.ToHashCode();
    }

    public static bool operator ==(ValueObject left, ValueObject right) =>
        left is null ? right is null : left.Equals(right);

    public static bool operator !=(ValueObject left, ValueObject right) => !(left == right);
}
