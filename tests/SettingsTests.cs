using System;
using USharpShared;
using Xunit;

namespace Tests
{
    public class SharedUtilsTests
    {
        [Fact]
        public void CipherRoundTrips()
        {
            string packed = SharedUtils.StringCipher.ForkEncrypt("secret");
            Assert.NotEqual("secret", packed);
            Assert.Equal("secret", SharedUtils.StringCipher.ForkDecrypt(packed));
        }
    }
}
