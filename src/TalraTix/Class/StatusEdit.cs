/*
 * Marks an object's pending edit: none, new, edited or deleted.
 */
namespace TalraTix.Class
{
    public enum StatusEdit
    {
        None,
        New,
        Edit,
        Delete
    }
}
