/*
 * Pairs a source system with its claims; Storage holds a list of these.
 */
using Archive.Enums.Policys;

namespace Archive.BE.Auth;

public class SourceSystemClaims
{
    public SourceSystemQuickLook SourceSystem { get; set; } = null!;
    public List<ClaimEnum> Claims { get; set; } = null!;
}
