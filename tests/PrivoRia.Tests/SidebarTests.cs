using TorneLin;
using Xunit;

namespace PrivoRia.Tests
{
    public class SidebarTests
    {
        [Fact]
        public void SignInSetsTheSessionAndSignOutClearsIt()
        {
            using (var addin = new LoadedAddin())
            {
                string cookie = addin.SignIn(paid: true);

                Assert.Equal(cookie, addin.Module.Cookie);
                Assert.Equal(CMAccountStatus.Active, addin.Module.AccountStatus);
                Assert.Equal(addin.Email, addin.Module.CMUserInfo.data.email);
                Assert.Equal(addin.Backend.GetUser(addin.Email).SfBccEmail, addin.Module.SalesForceUserInfo.salesforce_bcc_email);

                addin.ExplorerRegion.DashboardHelper.SignOut(null);

                Assert.True(string.IsNullOrEmpty(addin.Module.Cookie));
                Assert.Null(addin.Module.CMUserInfo);
                Assert.Empty(addin.Backend.Sessions);
            }
        }
    }
}
