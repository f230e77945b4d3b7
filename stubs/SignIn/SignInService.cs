// Stand-in for the outside sign-in services the program signs in with (Google's and Apple's OAuth 2
// servers, the iSchool school portal, DrareLix): nobody is signed in at a service until a driver or
// test names the person with SignInService.SetSignedInUser. Then the consent step gives a code for
// that person, the token step gives the person's tokens for the code (or for the refresh token), and
// the user-info step gives the person for the access token. Every other request fails (null).
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace SignIn
{
    /// <summary>
    /// A person signed in at a service. AccessToken and RefreshToken are the tokens the service
    /// gives for the person (made up by SetSignedInUser when left empty), so a driver can tell the
    /// backend the token before the program signs in.
    /// </summary>
    public class SignInUser
    {
        public string Id;
        public string Name;
        public string FirstName;
        public string LastName;
        public string Email;
        public string IconUrl;
        public string AccessToken;
        public string RefreshToken;
    }

    /// <summary>
    /// The token step's answer. IdToken is an unsigned JWT whose payload holds iss, aud, sub and email.
    /// </summary>
    public class SignInTokens
    {
        public string AccessToken;
        public string RefreshToken;
        public string IdToken;
    }

    public static class SignInService
    {
        public const string Google = "google";
        public const string Apple = "apple";
        public const string ISchool = "ischool";
        public const string DrareLix = "drarelix";

        private class Grant
        {
            public string Service;
            public string ClientId;
            public SignInUser User;
        }

        private static readonly object gate = new object();
        private static readonly Dictionary<string, SignInUser> signedIn = new Dictionary<string, SignInUser>();
        private static readonly Dictionary<string, Grant> codes = new Dictionary<string, Grant>();

        /// <summary>
        /// Driver and test hook: the person who signs in at the service from now on; null: nobody.
        /// </summary>
        public static void SetSignedInUser(string service, SignInUser user)
        {
            lock (gate)
            {
                if (user == null)
                {
                    signedIn.Remove(service);
                    return;
                }
                if (string.IsNullOrEmpty(user.AccessToken))
                {
                    user.AccessToken = service + "-access-" + Guid.NewGuid().ToString("N");
                }
                if (string.IsNullOrEmpty(user.RefreshToken))
                {
                    user.RefreshToken = service + "-refresh-" + Guid.NewGuid().ToString("N");
                }
                signedIn[service] = user;
            }
        }

        /// <summary>
        /// The consent page: the one-time code sent back to the program, or null when nobody signs in.
        /// </summary>
        public static string Authorize(string service, string clientId)
        {
            lock (gate)
            {
                SignInUser user;
                if (!signedIn.TryGetValue(service, out user))
                {
                    return null;
                }
                string code = service + "-code-" + Guid.NewGuid().ToString("N");
                codes[code] = new Grant { Service = service, ClientId = clientId, User = user };
                return code;
            }
        }

        /// <summary>
        /// The token step with a code from Authorize (or from the portal's link), good once.
        /// </summary>
        public static SignInTokens RedeemCode(string service, string code)
        {
            lock (gate)
            {
                Grant grant;
                if (code == null || !codes.Remove(code, out grant) || grant.Service != service || !IsSignedIn(service, grant.User))
                {
                    return null;
                }
                return TokensOf(grant);
            }
        }

        /// <summary>
        /// The token step with a refresh token given earlier.
        /// </summary>
        public static SignInTokens Refresh(string service, string clientId, string refreshToken)
        {
            lock (gate)
            {
                SignInUser user;
                if (!signedIn.TryGetValue(service, out user) || user.RefreshToken != refreshToken)
                {
                    return null;
                }
                return TokensOf(new Grant { Service = service, ClientId = clientId, User = user });
            }
        }

        /// <summary>
        /// The user-info step: the person the access token was given for, or null.
        /// </summary>
        public static SignInUser GetUser(string service, string accessToken)
        {
            lock (gate)
            {
                SignInUser user;
                if (!signedIn.TryGetValue(service, out user) || user.AccessToken != accessToken)
                {
                    return null;
                }
                return user;
            }
        }

        /// <summary>
        /// The person signs out at the service: its tokens and codes are refused from now on.
        /// </summary>
        public static void SignOut(string service)
        {
            lock (gate)
            {
                signedIn.Remove(service);
            }
        }

        private static bool IsSignedIn(string service, SignInUser user)
        {
            SignInUser current;
            return signedIn.TryGetValue(service, out current) && current == user;
        }

        private static SignInTokens TokensOf(Grant grant)
        {
            JObject payload = new JObject
            {
                { "iss", "https://" + grant.Service + ".sign-in.stand-in" },
                { "aud", grant.ClientId ?? "" },
                { "sub", grant.User.Id ?? "" },
                { "email", grant.User.Email ?? "" }
            };
            string idToken = Base64Url("{\"alg\":\"none\"}") + "." + Base64Url(payload.ToString(Newtonsoft.Json.Formatting.None)) + ".";
            return new SignInTokens
            {
                AccessToken = grant.User.AccessToken,
                RefreshToken = grant.User.RefreshToken,
                IdToken = idToken
            };
        }

        private static string Base64Url(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
