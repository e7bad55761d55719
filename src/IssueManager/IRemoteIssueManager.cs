/*
 * Adds service-address initialization and login state to the issue manager contract.
 */
namespace RemoteIssueCreator.IssueManager
{
    public interface IRemoteIssueManager:IIssueManager
    {
        void Initialize(string service_uri);

        bool Logged { get; }

        string LoginName { get; }
    }
}
