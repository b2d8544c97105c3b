using System;
using System.Text;
using Shared.Client.Url;
using Xunit;

namespace Security.Tests
{
    public class UrlFormatterTests
    {
        private static string Link(string json)
        {
            return "https://ctrl.example.com:8443/?config=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        [Fact]
        public void ProfileLinkGivesTheControllerUrlAndItsSettings()
        {
            var url = UrlFormatter.ValidateControllerUrl(Link("{\"caFingerprint\":\"AB\",\"identityProviderName\":\"local\",\"profileName\":\"Work\"}"), out var config);

            Assert.Equal("https://ctrl.example.com:8443/", url.ToString());
            Assert.Equal("AB", config.CaFingerprint);
            Assert.Equal("local", config.IdentityProviderName);
            Assert.Equal("Work", config.ProfileName);
        }

        [Fact]
        public void PlainAddressGetsHttpsAndNoSettings()
        {
            var url = UrlFormatter.ValidateControllerUrl(" ctrl.example.com ", out var config);

            Assert.Equal("https://ctrl.example.com/", url.ToString());
            Assert.Null(config.CaFingerprint);
            Assert.Null(UrlFormatter.GetUrlConfig(url));
        }

        [Theory]
        [InlineData("")]
        [InlineData("http://ctrl.example.com/")]
        [InlineData("https://ctrl.example.com/?config=%%%")]
        [InlineData("https://exa mple/")]
        public void UnusableUrlIsRefusedWithAText(string url)
        {
            var error = Assert.Throws<UrlException>(() => UrlFormatter.ValidateControllerUrl(url, out _));

            Assert.False(string.IsNullOrEmpty(error.UserFriendlyError));
        }
    }
}
