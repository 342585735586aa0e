using System.Collections.Generic;
using tray.Controls;
using tray.Pages;
using Xunit;

namespace tray.Tests
{
    public class AuthenticationTests
    {
        private static Dictionary<string, string> TokenReply()
        {
            return new Dictionary<string, string>
            {
                { "access_token", "access-1" },
                { "refresh_token", "refresh-1" },
                { "expires_in", "3600" },
                { "token_type", "Bearer" },
                { "scope", "ncx" },
                { "ncx_token", "ncx-1" }
            };
        }

        [Fact]
        public void TokensFromTheTokenReplyComeBackInPlaintext()
        {
            AccessTokenInfo tokens = new AccessTokenInfo(TokenReply());
            Assert.Equal("access-1", tokens.getAccessToken());
            Assert.Equal("refresh-1", tokens.getRefreshToken());
            Assert.Equal("ncx-1", tokens.getNcxToken());
            Assert.Equal("3600", tokens.expires_in);

            Dictionary<string, string> withoutNcxToken = TokenReply();
            withoutNcxToken.Remove("ncx_token");
            Assert.Throws<KeyNotFoundException>(() => new AccessTokenInfo(withoutNcxToken));
        }

        [Fact]
        public void MetadataTakesTheConfigsEndpointFromNcaConfigs()
        {
            var reply = new Dictionary<string, string>
            {
                { "ztni_id", "net-1" },
                { "issuer", "https://localhost:5001" },
                { "authorization_endpoint", "https://localhost:5001/authorize" },
                { "token_endpoint", "https://localhost:5001/token" },
                { "nca_configs", "https://localhost:5001/nca_configs" },
                { "logout_endpoint", "https://localhost:5001/logout" }
            };
            Assert.Equal("https://localhost:5001/nca_configs", new AuthzServerMetadata(reply).nca_configs_endpoint);

            reply.Remove("nca_configs");
            Assert.Throws<KeyNotFoundException>(() => new AuthzServerMetadata(reply));
        }
    }
}
