/*
 * Declares an entity carrying a settable string Id.
 */
namespace Archive.DAL.DocumentStore.Store
{
  public interface IBaseEntity
  {
    string Id { get; set; }
  }
}
