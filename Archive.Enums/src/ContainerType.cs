/*
 * Kind of a container; only named as a property type, no value is used.
 */
namespace Archive.Enums;

public enum ContainerType
{
}
