/*
 * Checks how the host folder's provider saves and reads a login and password under the settings
 * node for the current user. The password is stored encrypted, and a fresh ciphertext is produced
 * on each save. Without a current user, nothing is written or read.
 */
using System;
using Solrovan;
using Xunit;

namespace RemoteIssueCreator.Tests
{
    public sealed class UserInfoTests : IDisposable
    {
        /// <summary>
        /// Settings path of the password stored for the user "operator", the login restored at the
        /// end of the last test.
        /// </summary>
        private const string PasswordPath = @"user_infos\operator\password";
        private readonly HostFolder _host = new HostFolder();

        public void Dispose() => _host.Dispose();

        [Fact]
        public void SavedLoginAndPasswordReadBackWhileThePasswordIsStoredEncryptedAnewEachTime()
        {
            _host.Provider.SaveUserInfo("ivanov", "s3cret pass");

            Assert.Equal(Tuple.Create("ivanov", "s3cret pass"), _host.Provider.GetUserInfo());
            var stored = Assert.IsType<string>(_host.SettingsNode.GetValue(PasswordPath));
            Assert.NotEmpty(stored);
            // The stored value must not expose the plain password.
            Assert.DoesNotContain("s3cret", stored);

            _host.Provider.SaveUserInfo("ivanov", "s3cret pass");

            // Saving the same password again stores a different string that still decrypts to the
            // same text.
            Assert.NotEqual(stored, _host.SettingsNode.GetValue(PasswordPath));
            Assert.Equal(Tuple.Create("ivanov", "s3cret pass"), _host.Provider.GetUserInfo());
        }

        [Fact]
        public void SignOutKeepsTheLoginWithoutPassword()
        {
            _host.Provider.SaveUserInfo("ivanov", "s3cret pass");
            // Saving an empty password keeps the login and reads the password back as null.
            _host.Provider.SaveUserInfo("ivanov", string.Empty);

            Assert.Equal(Tuple.Create("ivanov", (string)null), _host.Provider.GetUserInfo());
        }

        [Fact]
        public void NothingIsStoredOrReadWithoutCurrentUser()
        {
            // CurrentUser is shared environment state, so this test restores it before finishing.
            SolrovanEnvironment.AdministrationImpl.CurrentUser = null;

            _host.Provider.SaveUserInfo("ivanov", "s3cret pass");

            Assert.Null(_host.SettingsNode.GetValue(@"user_infos\\login"));
            Assert.Equal(Tuple.Create((string)null, (string)null), _host.Provider.GetUserInfo());
            SolrovanEnvironment.AdministrationImpl.CurrentUser = new User { Login = "operator" };
            // Restoring the user still finds nothing, since the earlier save wrote nothing under
            // any user.
            Assert.Equal(Tuple.Create((string)null, (string)null), _host.Provider.GetUserInfo());
        }
    }
}
