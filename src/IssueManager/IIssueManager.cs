/*
 * Issue tracker contract for checking credentials, listing active issues and submitting new ones;
 * Try methods report success.
 */
using System.Collections.Generic;
using RemoteIssueCreator.ObjectModel;

namespace RemoteIssueCreator.IssueManager
{
    public interface IIssueManager
    {
        bool TryCheckAuthentication(Authentication authentication, out bool result);

        List<IssueInfo> GetActiveIssues();

        bool TryWriteNewIssue(IssueMessage message);
    }
}
