// Stand-in for Poly Toolkit's OAuth 2 identity component (PolyToolkitInternal.OAuth2Identity): signs
// the user in at a sign-in service (the stand-in SignIn.SignInService), keeps the tokens and the
// profile, and keeps the refresh token in PlayerPrefs ("_PTOAuthRefreshKey_<service>") so that a
// later sign-in needs no prompt.
using System;
using System.Collections;
using SignIn;
using UnityEngine;

namespace PolyToolkitInternal
{
    public class OAuth2Identity : MonoBehaviour
    {
        public class UserInfo
        {
            public string id;
            public string name;
            public string email;
            public string iconUrl;
        }

        private string service;
        private string clientId;
        private Coroutine pending;

        public bool LoggedIn
        {
            get { return AccessToken != null; }
        }

        public bool WaitingOnAuthorization
        {
            get { return pending != null; }
        }

        public string AccessToken { get; private set; }

        public string RefreshToken { get; private set; }

        public UserInfo Profile { get; private set; }

        private string RefreshKey
        {
            get { return "_PTOAuthRefreshKey_" + service; }
        }

        public void Setup(string service, string clientId)
        {
            this.service = service;
            this.clientId = clientId;
        }

        /// <summary>
        /// Signs in with the saved refresh token, else (when promptUserIfNoToken) asks the user at
        /// the service. The callbacks come on a later frame.
        /// </summary>
        public void Login(Action onSuccess, Action onFailure, bool promptUserIfNoToken)
        {
            CancelLogin();
            pending = StartCoroutine(DoLogin(onSuccess, onFailure, promptUserIfNoToken));
        }

        public void CancelLogin()
        {
            if (pending != null)
            {
                StopCoroutine(pending);
                pending = null;
            }
        }

        private IEnumerator DoLogin(Action onSuccess, Action onFailure, bool promptUserIfNoToken)
        {
            yield return null;
            pending = null;

            SignInTokens tokens = null;
            string saved = PlayerPrefs.GetString(RefreshKey, "");
            if (saved != "")
            {
                tokens = SignInService.Refresh(service, clientId, saved);
            }
            if (tokens == null && promptUserIfNoToken)
            {
                tokens = SignInService.RedeemCode(service, SignInService.Authorize(service, clientId));
            }
            SignInUser user = tokens == null ? null : SignInService.GetUser(service, tokens.AccessToken);
            if (user == null)
            {
                onFailure();
                yield break;
            }

            AccessToken = tokens.AccessToken;
            RefreshToken = tokens.RefreshToken;
            Profile = new UserInfo { id = user.Id, name = user.Name, email = user.Email, iconUrl = user.IconUrl };
            PlayerPrefs.SetString(RefreshKey, RefreshToken);
            onSuccess();
        }
    }
}
