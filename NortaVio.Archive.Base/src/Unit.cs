/*
 * The type with a single value, used as the success value of results that carry no data.
 */
namespace NortaVio.Archive.Base;

public readonly struct Unit : IEquatable<Unit>
{
    public bool Equals(Unit other) => true;

    public override bool Equals(object obj) => obj is Unit;

    public override int GetHashCode() => 0;

    public override string ToString() => "()";
}
