using System.Net;
using FendaTia.BelbedexHttp;
using Xunit;

namespace Tests.FendaTia
{
    [Collection("Cloud")]
    public class CloudClientTests
    {
        private readonly CloudStandIn mCloud;

        public CloudClientTests(CloudStandIn cloud)
        {
            mCloud = cloud;
        }

        [Theory]
        [InlineData("installer@test.localhost", "wrong", BelbedexCloudAuth.LOGIN_ERROR_INVALID_USERNAME_PASSWORD)]
        [InlineData("inactive@localhost", CloudStandIn.PASSWORD, BelbedexCloudAuth.LOGIN_ERROR_NOT_ACTIVE)]
        public void AFailedLoginGetsItsReasonFromTheServer(string user, string password, int reason)
        {
            mCloud.Connect();
            Assert.NotEqual(HttpStatusCode.OK, BelbedexCloudAuth.UserLogin(user, password).GetAwaiter().GetResult());
            Assert.Equal(reason, BelbedexCloudAuth.CheckReasonOfLoginFailure(user, password).GetAwaiter().GetResult());
            Assert.Null(BelbedexCloudAuth.GetUserProfile().GetAwaiter().GetResult());
        }
    }
}
