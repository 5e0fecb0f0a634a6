/*
 * An empty class whose only member is a parameterless constructor, holding no state or behavior.
 */
namespace Archive.BL
{
    public class SuperuserNotification
    {
        public SuperuserNotification()
        {
        }
    }
}
