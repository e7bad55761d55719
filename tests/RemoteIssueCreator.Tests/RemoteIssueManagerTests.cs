/*
 * Checks RemoteIssueManager against an in-process fake issue service whose URI each test's manager
 * is initialized with in the constructor. The fake records every request as a path plus named
 * multipart parts, and its Answer function maps a request path to the status and body the fake
 * replies with. SignIn runs first in most tests because, as the assertions show, listing and
 * writing issues send nothing before a successful authentication. xUnit builds a new instance per
 * test, so each test gets its own fake and manager, and Dispose shuts that fake down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using RemoteIssueCreator.IssueManager;
using RemoteIssueCreator.ObjectModel;
using Xunit;

namespace RemoteIssueCreator.Tests
{
    public sealed class RemoteIssueManagerTests : IDisposable
    {
        private readonly FakeIssueService _service = new FakeIssueService();
        private readonly RemoteIssueManager _manager = new RemoteIssueManager();

        public RemoteIssueManagerTests()
        {
            _manager.Initialize(_service.Uri);
        }

        public void Dispose() => _service.Dispose();

        private void SignIn()
        {
            // With the fake's default answer, the call must report that the server was reached and
            // the out result must report accepted credentials.
            Assert.True(_manager.TryCheckAuthentication(new Authentication { Login = "ivanov", Password = "pass" }, out var result));
            Assert.True(result);
        }

        [Fact]
        public void AcceptedSignInSetsLoggedAndLoginName()
        {
            SignIn();

            Assert.True(_manager.Logged);
            Assert.Equal("ivanov", _manager.LoginName);
            // Sign-in is exactly one request, carrying the credentials as JSON in a part named
            // "authentication".
            var (path, parts) = Assert.Single(_service.Requests);
            Assert.Equal("/Authentication", path);
            Assert.Equal("ivanov", (string)JObject.Parse(parts["authentication"].Content)["Login"]);
            Assert.Equal("pass", (string)JObject.Parse(parts["authentication"].Content)["Password"]);
        }

        [Fact]
        public void RefusedPasswordAnswersFalseAndStaysSignedOut()
        {
            // A 200 reply with a refusal body separates a refused login from a transport failure:
            // the call still returns true, but result is false.
            _service.Answer = path => (200, "\"Authentication failed\"");

            Assert.True(_manager.TryCheckAuthentication(new Authentication { Login = "ivanov", Password = "wrong" }, out var result));

            Assert.False(result);
            Assert.False(_manager.Logged);
            Assert.Null(_manager.LoginName);
        }

        [Fact]
        public void UnreachableServerFailsTheSignIn()
        {
            var manager = new RemoteIssueManager();
            // FreePort supplies a port with nothing listening, so the connection fails and both
            // the return value and result are false.
            manager.Initialize($"http://127.0.0.1:{FakeIssueService.FreePort()}");

            Assert.False(manager.TryCheckAuthentication(new Authentication { Login = "ivanov", Password = "pass" }, out var result));
            Assert.False(result);
        }

        [Fact]
        public void ActiveIssuesAreParsedAfterSignInOnly()
        {
            // Before sign-in the manager answers null without contacting the server.
            Assert.Null(_manager.GetActiveIssues());
            Assert.Empty(_service.Requests);

            SignIn();
            _service.Answer = path => (200, "[{\"Id\":7,\"Title\":\"Crash\",\"Status\":\"New\",\"UriToIssue\":\"http://issues/7\"}]");
            var issue = Assert.Single(_manager.GetActiveIssues());

            Assert.Equal((7, "Crash", "New", "http://issues/7"), (issue.Id, issue.Title, issue.Status, issue.UriToIssue));
            Assert.Equal("/ActiveIssues", _service.Requests.Last().Path);
            // Later calls resend the credentials remembered from sign-in.
            Assert.Contains("ivanov", _service.Requests.Last().Parts["authentication"].Content);

            // A non-success status yields null, not an empty list.
            _service.Answer = path => (401, "");
            Assert.Null(_manager.GetActiveIssues());
        }

        [Fact]
        public void NewIssueCarriesCredentialsMessageAndEachAttachmentWithAPath()
        {
            var file_path = Path.GetTempFileName();
            File.WriteAllText(file_path, "archived settings");
            Assert.False(_manager.TryWriteNewIssue(new IssueMessage { Title = "Before sign-in" }));
            Assert.Empty(_service.Requests);
            SignIn();

            var sent = _manager.TryWriteNewIssue(new IssueMessage
            {
                Id = 7,
                Title = "#7 - Crash",
                Body = "Again",
                AttachedFiles = new List<AttachmentInfo>
                {
                    new AttachmentInfo("Application settings", "Settings.zip", file_path),
                    new AttachmentInfo("Debug logs", "Logs.zip", new Dictionary<string, string>())
                }
            });

            Assert.True(sent);
            var (path, parts) = _service.Requests.Last();
            Assert.Equal("/WriteNewIssue", path);
            // The file attachment's part is named by its full path, while the attachment built
            // from a dictionary adds no part, so exactly three keys are expected.
            Assert.Equal(new[] { "authentication", "message", file_path }, parts.Keys);
            Assert.Contains("ivanov", parts["authentication"].Content);
            var message = JObject.Parse(parts["message"].Content);
            Assert.Equal((7, "#7 - Crash", "Again"), ((int)message["Id"], (string)message["Title"], (string)message["Body"]));
            // The part keeps the attachment's display file name while its content is read from the
            // file on disk.
            Assert.Equal(("Settings.zip", "archived settings"), (parts[file_path].FileName, parts[file_path].Content));

            // A server error makes the write return false even while signed in.
            _service.Answer = path => (500, "");
            Assert.False(_manager.TryWriteNewIssue(new IssueMessage { Title = "Refused" }));
            File.Delete(file_path);
        }

        [Fact]
        public void CallsBeforeInitializeThrow()
        {
            var manager = new RemoteIssueManager();

            // Assert.Throws requires the exact type System.Exception, not a subclass.
            Assert.Throws<Exception>(() => manager.TryCheckAuthentication(new Authentication(), out _));
            Assert.Throws<Exception>(() => manager.GetActiveIssues());
            Assert.Throws<Exception>(() => manager.TryWriteNewIssue(new IssueMessage()));
        }
    }
}
