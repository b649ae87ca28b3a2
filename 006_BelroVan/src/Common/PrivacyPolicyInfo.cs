/*
 * Stores the accepted and latest privacy-policy version strings. Both start as empty strings
 * rather than null. The setters store whatever they are given, including null, with no comparison
 * or check.
 */
namespace BelroVan.Common
{
    public class PrivacyPolicyInfo
    {
        private string _AcceptedPrivacyPolicyVersion = "";
        public string AcceptedPrivacyPolicyVersion
        {
            set { _AcceptedPrivacyPolicyVersion = value; }
            get { return _AcceptedPrivacyPolicyVersion; }
        }

        private string _LatestPrivacyPolicyVersion = "";
        public string LatestPrivacyPolicyVersion
        {
            set { _LatestPrivacyPolicyVersion = value; }
            get { return _LatestPrivacyPolicyVersion; }
        }

    }
}
