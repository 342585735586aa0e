/*
 * Holds an identifier and a set of endpoint URLs read from a decoded metadata dictionary, copying
 * six entries into public fields when constructed.
 */
using System.Collections.Generic;

namespace tray.Pages
{
    public class AuthzServerMetadata
    {
        public string ztni_id;
        public string issuer;
        public string authorization_endpoint;
        public string token_endpoint;
        public string nca_configs_endpoint;
        public string logout_endpoint;

        /// <summary>
        /// Each key must be present or the indexer throws KeyNotFoundException; the
        /// nca_configs_endpoint field reads the key "nca_configs", and "ztni_id" is written into
        /// the dictionary by LoginPage.
        /// </summary>
        public AuthzServerMetadata(Dictionary<string, string> authzServerMetadataDecoded)
        {
            this.ztni_id = authzServerMetadataDecoded["ztni_id"];
            this.issuer = authzServerMetadataDecoded["issuer"];
            this.authorization_endpoint = authzServerMetadataDecoded["authorization_endpoint"];
            this.token_endpoint = authzServerMetadataDecoded["token_endpoint"];
            this.nca_configs_endpoint = authzServerMetadataDecoded["nca_configs"];
            this.logout_endpoint = authzServerMetadataDecoded["logout_endpoint"];
        }
    }
}
