/*
 * Keeps the results of a decoded token endpoint response, holding the access, refresh and NCX
 * tokens only as Windows DPAPI-protected bytes for the current user, while expiry, scope and token
 * type stay plain strings. Each getter unprotects its token on demand and each setter protects the
 * new value. JsonRoot, Data and Attributes describe a nested JSON shape carrying a public key and
 * an IP string.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace tray.Controls
{
    /// <summary>
    /// Stores token endpoint information and encrypts it in memory.
    /// </summary>
    class AccessTokenInfo
    {
        /// <summary>
        /// Encrypt and Decrypt both pass this same entropy; bytes protected with one entropy value
        /// cannot be unprotected with another.
        /// </summary>
        private static readonly byte[] additionalEntropy = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00 };
        private byte[] accessToken;
        private byte[] refreshToken;
        public string expires_in;
        public string scope;
        public string token_type;
        private byte[] ncx_token;

        /// <summary>
        /// The indexer throws KeyNotFoundException if any of the six keys is absent, so the
        /// dictionary must contain all of them.
        /// </summary>
        public AccessTokenInfo(Dictionary<string, string> tokenEndpointDecoded)
        {
            accessToken = Encrypt(tokenEndpointDecoded["access_token"]);
            refreshToken = Encrypt(tokenEndpointDecoded["refresh_token"]);
            expires_in = tokenEndpointDecoded["expires_in"];
            token_type = tokenEndpointDecoded["token_type"];
            scope = tokenEndpointDecoded["scope"];
            ncx_token = Encrypt(tokenEndpointDecoded["ncx_token"]);
        }

        private byte[] Encrypt(string value)
        {
            // CurrentUser scope means only the same Windows user account can unprotect the result.
            return ProtectedData.Protect(Encoding.ASCII.GetBytes(value), additionalEntropy, DataProtectionScope.CurrentUser);
        }
        private string Decrypt(byte[] encryptedToken)
        {
            // Throws CryptographicException if the bytes were altered or were protected under
            // another user or entropy.
            byte[] outputBuffer = ProtectedData.Unprotect(encryptedToken, additionalEntropy, DataProtectionScope.CurrentUser);

            return Encoding.ASCII.GetString(outputBuffer);
        }
        /// <summary>
        /// Get access token in plaintext.
        /// </summary>
        public string getAccessToken()
        {
            return Decrypt(accessToken);
        }
        /// <summary>
        /// Set access token.
        /// </summary>
        public void setAccessToken(string accessToken)
        {
            this.accessToken = Encrypt(accessToken);
        }
        /// <summary>
        /// Get refresh token in plaintext.
        /// </summary>
        public string getRefreshToken()
        {
            return Decrypt(refreshToken);
        }
        /// <summary>
        /// Set refresh token.
        /// </summary>
        public void setRefreshToken(string refreshToken)
        {
            this.refreshToken = Encrypt(refreshToken);
        }
        /// <summary>
        /// Get NCX token in plaintext.
        /// </summary>
        public string getNcxToken()
        {
            return Decrypt(ncx_token);
        }
        /// <summary>
        /// Set NCX Token.
        /// </summary>
        public void setNcxToken(string ncxToken)
        {
            this.ncx_token = Encrypt(ncxToken);
        }
    }
    /// <summary>
    /// The root wraps a Data object, which in turn wraps Attributes.
    /// </summary>
    public class JsonRoot
    {
        public Data data { get; set; }
    }
    public class Data
    {
        public string type { get; set; }
        public string id { get; set; }
        public Attributes attributes { get; set; }
    }
    public class Attributes
    {
        public string fpm_public_key { get; set; }
        public string ncx_ip { get; set; }
    }
}
