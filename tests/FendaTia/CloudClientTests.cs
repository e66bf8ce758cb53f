using System.Collections.Generic;
using System.Net;
using FendaTia;
using FendaTia.BelbedexHttp;
using FendaTia.JSONElements;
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

        [Fact]
        public void LoginGivesTheUsersProfile()
        {
            mCloud.Connect();
            Assert.Equal(HttpStatusCode.OK, BelbedexCloudAuth.UserLogin("installer@test.localhost", CloudStandIn.PASSWORD).GetAwaiter().GetResult());

            JSONAdministrator user = BelbedexCloudAuth.GetUserProfile().GetAwaiter().GetResult();
            Assert.Equal("installer@test.localhost", user.email);
            Assert.Equal(HttpStatusCode.OK, BelbedexCloudAuth.IsInstaller(user).GetAwaiter().GetResult());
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

        [Fact]
        public void ABlobGoesUpAndComesBack()
        {
            mCloud.Connect("blob@localhost");
            Assert.Equal(HttpStatusCode.OK, BelbedexCloudBlob.sendBlobAsync(BelbedexCloudBlob.IIT_PROJECT_LIST_KEY, "[\"site-1\",\"site-2\"]").GetAwaiter().GetResult());

            List<BelbedexBlob> blobs = BelbedexCloudBlob.GetUserBlobs(BelbedexCloudBlob.IITBlobFilter).GetAwaiter().GetResult();
            Assert.Equal(BelbedexCloudBlob.IIT_PROJECT_LIST_KEY, Assert.Single(blobs).key);
            Assert.Equal("site-2", (string)BelbedexCloudBlob.getBlobAsJsonArrayAsync(BelbedexCloudBlob.IIT_PROJECT_LIST_KEY).GetAwaiter().GetResult()[1]);
        }

        [Fact]
        public void GdprAsksUntilEveryStatementIsAnsweredAndTheMandatoryOnesAccepted()
        {
            mCloud.Connect("fresh@localhost");
            List<Dictionary<string, string>> stms;
            Assert.True(FormGpdr.checkForGpdrUpdates(out stms, null));

            // The optional statement refused, the mandatory one accepted: nothing more to ask.
            List<StmApplied> answers = new List<StmApplied>();
            foreach (Dictionary<string, string> stm in stms)
                answers.Add(new StmApplied() { STM_ID = stm["STM_ID"], Mandatory = stm["Mandatory"], is_applyed = stm["Mandatory"] == "1" ? "1" : "-1" });
            JSONGPDR_Update update = new JSONGPDR_Update() { origin = BelbedexHttpClient.getBelbedexHttpClientOrigin(), stm_list = answers };
            Assert.Equal(HttpStatusCode.OK, BelbedexCloudGpdr.UpdateGpdrStatus(update).GetAwaiter().GetResult().StatusCode);

            Assert.False(FormGpdr.checkForGpdrUpdates(out stms, null));
        }

        [Fact]
        public void AnEulaIsAskedForUntilTheUserAcceptedItForThatSerial()
        {
            mCloud.Connect("eula@localhost");
            List<JSONEULAStatement> pending;
            Assert.True(FormEula.checkForEulaUpdates("AAAA-BBBB-0001", out pending));

            List<JSONEULAApprovalStatus> approvals = new List<JSONEULAApprovalStatus>();
            foreach (JSONEULAStatement stm in pending)
                approvals.Add(new JSONEULAApprovalStatus() { STM_ID = stm.STM_ID, product_code = stm.product_code, is_applyed = JSONEULAApprovalStatus.APPLIED });
            Assert.True(BelbedexCloudLicense.UpdateEULA("AAAA-BBBB-0001", approvals).GetAwaiter().GetResult().isSuccess());

            Assert.False(FormEula.checkForEulaUpdates("AAAA-BBBB-0001", out pending));
            Assert.True(FormEula.checkForEulaUpdates("AAAA-BBBB-0002", out pending));
        }
    }
}
