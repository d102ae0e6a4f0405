/*
 * Signs in through NetAffxAuthVM against a TestHost given the application account and the test
 * user's USER:PASSWORD. With the right password, the connection check, IsValid and IsValidAuth are
 * all expected to pass.
 */
using System;
using Xunit;

namespace NetAffxLibraryHandler.Tests
{
    public class AuthTests
    {
        [Fact]
        public void SignInSucceedsWithTheRightPasswordOnly()
        {
            using (var host = new TestHost(TestHost.AppAccount, TestHost.User + ":" + TestHost.Password))
            {
                var vm = new NetAffxAuthVM { ConfigurationService = host.Config, User = TestHost.User, Password = TestHost.Password };
                string message;
                Assert.True(vm.IsValidConnection(out message));
                Assert.True(vm.IsValid);
                Assert.True(vm.IsValidAuth());

                // A wrong password makes IsValidAuth throw rather than return false.
                vm.Password = "wrong";
                Assert.Throws<Exception>(() => vm.IsValidAuth());

                // An empty user is enough to make IsValid false.
                vm.User = "";
                Assert.False(vm.IsValid);
            }
        }
    }
}
