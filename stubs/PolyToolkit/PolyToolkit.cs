// Stand-in for Poly Toolkit (PolyToolkit): the sign-in configuration and the result status its
// authenticators report.
namespace PolyToolkit
{
    public class PolyAuthConfig
    {
        public string apiKey;
        public string clientId;
        public string clientSecret;

        public PolyAuthConfig(string apiKey, string clientId, string clientSecret)
        {
            this.apiKey = apiKey;
            this.clientId = clientId;
            this.clientSecret = clientSecret;
        }
    }

    public struct PolyStatus
    {
        public bool ok;
        public string errorMessage;

        public static PolyStatus Success()
        {
            return new PolyStatus { ok = true };
        }

        public static PolyStatus Error(string errorMessage)
        {
            return new PolyStatus { ok = false, errorMessage = errorMessage };
        }
    }
}
