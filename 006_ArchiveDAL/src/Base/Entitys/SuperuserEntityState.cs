/*
 * Names the two superuser entity states, starting at one, so the default zero is neither.
 */
namespace Archive.DAL.Base.Entitys;

public enum SuperuserEntityState
{
    Active = 1,
    Deleted = 2
}
