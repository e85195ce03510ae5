/*
 * Contract for creating ExpandSession instances, either without a user or for a given user ID.
 */
namespace Expand.Data
{
    public interface ISessionCreator
    {
        ExpandSession CreateSession();

        ExpandSession CreateSession(int UserId);
    }
}
