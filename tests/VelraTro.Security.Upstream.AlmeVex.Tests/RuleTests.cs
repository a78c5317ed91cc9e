/*
 * Checks two rules without a server: how Md5Info is built for a car entrance request, and which
 * response codes count as success.
 */
using VelraTro.Security.Upstream.AlmeVex.Model;
using VelraTro.Security.Upstream.AlmeVex.Request;
using Xunit;

namespace VelraTro.Security.Upstream.AlmeVex.Tests
{
    /// <summary>
    /// 每次推送所依赖的规则
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void Md5InfoIsUpperMd5OfOpenTextWithPrivateKey()
        {
            var request = new CarEntranceRequest
            {
                BaseInfo = new CarEntrance { VehicleNo = "粤B12345", RegionCode = "1,P001", PrivateKey = "KEY" }
            };

            // The expected plain text is "粤B12345" + "1P001" + "KEY": the vehicle number, then the
            // region code without its comma, then the private key, hashed as UTF-8 and written as
            // upper-case hex.
            var expected = Convert.ToHexString(System.Security.Cryptography.MD5.HashData("粤B123451P001KEY"u8.ToArray()));
            Assert.Equal(expected, request.Md5Info);
        }

        [Theory]
        [InlineData("0", true)]
        [InlineData("100", true)]
        [InlineData("-200", false)]
        public void ResponseIsSuccessfulOnlyForCodes0And100(string code, bool successful)
        {
            // Codes 0 and 100 must succeed and -200 must fail; no other codes are checked.
            Assert.Equal(successful, new Response.Response { Code = code }.IsSuccessful);
        }
    }
}
