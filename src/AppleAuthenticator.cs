using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using PolyToolkitInternal;
using UnityEngine;

/// <summary>
/// Credentials passed unchanged to AppleOAuth2Identity.Setup.
/// </summary>
public struct AppleAuthConfig
{
	public string clientId;
	public string teamId;
	public string keyId;
	public string privateKey;


	public AppleAuthConfig(string clientId, string teamId, string keyId, string privateKey)
	{
		this.clientId = clientId;
		this.teamId = teamId;
		this.keyId = keyId;
		this.privateKey = privateKey;
	}
}

/// <summary>
/// Handles authenticating with Apple's oauth2 identity provider.
/// </summary>
public class AppleAuthenticator : MonoBehaviour
{
	/// <summary>
	/// Set only by Initialize and cleared by Shutdown. The Instance getter asserts it is non-null.
	/// </summary>
	private static AppleAuthenticator instance;

	/// <summary>
	/// Singleton... must have call Initialize().
	/// </summary>
	public static AppleAuthenticator Instance
	{
		get
		{
			PolyUtils.AssertNotNull(instance,
				"Can't access Authenticator.Instance before calling Authenticator.Initialize");
			return instance;
		}
	}

	public static bool IsInitialized
	{
		get { return instance != null; }
	}

	private AppleOAuth2Identity oauth2Identity;

	/// <summary>
	/// True if the user is authenticated.
	/// </summary>
	public bool IsAuthenticated
	{
		get { return oauth2Identity != null && oauth2Identity.LoggedIn; }
	}

	/// <summary>
	/// True if we're waiting on an authentication request to complete.
	/// </summary>
	public bool IsAuthenticating
	{
		get { return oauth2Identity != null && oauth2Identity.WaitingOnAuthorization; }
	}

	/// <summary>
	/// True if authentication is supported on this platform.
	/// </summary>
	public bool IsAuthenticationSupported
	{
		get
		{
			// Only desktop players and editors are supported. On other platforms no identity
			// component is created, so every public method must check support before touching
			// oauth2Identity.
			return (Application.platform == RuntimePlatform.WindowsPlayer ||
					Application.platform == RuntimePlatform.OSXPlayer ||
					Application.platform == RuntimePlatform.WindowsEditor ||
					Application.platform == RuntimePlatform.OSXEditor);
		}
	}

	/// <summary>
	/// The most recent AuthCode used for authentication. Null if never authenticated.
	/// </summary>
	public string AuthCode
	{
		get { return oauth2Identity == null ? null : oauth2Identity.auth_Code; }
	}

	/// <summary>
	/// The most recent AccessToken used for authentication. Null if never authenticated.
	/// </summary>
	public string AccessToken
	{
		get { return oauth2Identity == null ? null : oauth2Identity.AccessToken; }
	}

	public string RefreshToken
	{
		get { return oauth2Identity == null ? null : oauth2Identity.RefreshToken; }
	}

	public string IdToken
	{
		get { return oauth2Identity == null ? null : oauth2Identity.id_token; }
	}

	/// <summary>
	/// First name of signed-in user. Null if not authenticated.
	/// </summary>
	public string UserFirstName
	{
		get
		{
			return oauth2Identity == null || oauth2Identity.Profile == null ? null :
				oauth2Identity.Profile.firstName;
		}
	}

	/// <summary>
	/// Last name of signed-in user. Null if not authenticated.
	/// </summary>
	public string UserLastName
	{
		get
		{
			return oauth2Identity == null || oauth2Identity.Profile == null ? null :
				oauth2Identity.Profile.lastName;
		}
	}

	/// <summary>
	/// Email of the currently-signed-in user. Null if not signed in.
	/// </summary>
	public string UserEmail
	{
		get
		{
			return oauth2Identity == null || oauth2Identity.Profile == null ? null :
				oauth2Identity.Profile.email;
		}
	}

	public static void Initialize(AppleAuthConfig config)
	{
		// A second Initialize trips this assertion. Callers check IsInitialized first.
		PolyUtils.AssertTrue(instance == null, "Authenticator.Initialize called twice.");
		var go = PolyInternalUtils.CreateSingletonGameObject("Apple Authenticator");
		instance = go.AddComponent<AppleAuthenticator>();

		// Log platform info:
		PtDebug.LogFormat("Platform: {0}, authentication supported: {1}",
			Application.platform, instance.IsAuthenticationSupported);

		// Certificate validation is replaced process-wide only on supported platforms, and it is
		// set before any sign-in request is made.
		if (instance.IsAuthenticationSupported)
		{
			InitializeCertificateValidation();
			instance.Setup(config);
		}
	}

	private void Setup(AppleAuthConfig config)
	{
		oauth2Identity = gameObject.AddComponent<AppleOAuth2Identity>();
		oauth2Identity.Setup(config.clientId, 
			config.teamId, 
			config.keyId, 
			config.privateKey);
	}

	public static void Shutdown()
	{
		// Throws if Initialize was never called, because instance is null.
		DestroyImmediate(instance.gameObject);
		instance = null;
	}

	/// <summary>
	/// Begins authentication process.
	/// </summary>
	/// <param name="interactive">whether the authentication is interactive</param>
	/// <param name="callback">Function to call once it completes</param>
	public void Authenticate(bool interactive, Action<PolyToolkit.PolyStatus> callback)
	{
		if (!instance.IsAuthenticationSupported)
		{
			callback(PolyToolkit.PolyStatus.Error("Authentication is not supported on this platform."));
			return;
		}

		// Both outcomes stop the local HTTP listener before reporting, so the callback runs with
		// the listener already closed.
		oauth2Identity.Login(() =>
		{
			oauth2Identity.StopHttpListener();
			callback(PolyToolkit.PolyStatus.Success());
		}, () =>
		{
			oauth2Identity.StopHttpListener();
			callback(PolyToolkit.PolyStatus.Error("Authentication failed."));
		}, interactive);
	}

	public void Authenticate(string accessToken, string refreshToken, Action<PolyToolkit.PolyStatus> callback)
	{
		if (!instance.IsAuthenticationSupported)
		{
			callback(PolyToolkit.PolyStatus.Error("Authentication is not supported on this platform."));
			return;
		}

		oauth2Identity.LoginWithTokens(() =>
		{
			oauth2Identity.StopHttpListener();
			callback(PolyToolkit.PolyStatus.Success());
		}, () =>
		{
			oauth2Identity.StopHttpListener();
			callback(PolyToolkit.PolyStatus.Error("Authentication failed (with tokens)."));
		}, accessToken, refreshToken);
	}

	/// <summary>
	/// Cancels an authentication currently in progress (i.e. that calls back only once authentication
	/// completes).
	/// </summary>
	public void CancelAuthentication()
	{
		if (!instance.IsAuthenticationSupported)
		{
			return;
		}
		oauth2Identity.CancelLogin();
	}

	/// <summary>
	/// Signs out. You must not be in the middle of an authentication operation.
	/// </summary>
	public void SignOut()
	{
		if (!instance.IsAuthenticationSupported)
		{
			return;
		}

		oauth2Identity.Logout();
	}

	/// <summary>
	/// Runs once at startup to enable revocation validation.
	/// </summary>
	private static void InitializeCertificateValidation()
	{
		// The callback is global to ServicePointManager, so it applies to every request in the
		// process that uses it, not just sign-in.
		ServicePointManager.ServerCertificateValidationCallback = delegate
		(
			object sender,
			X509Certificate certificate,
			X509Chain chain,
			SslPolicyErrors sslPolicyErrors
		)
		{
			// If there is a certificate error, check the revocation list and certificate chain.
			if (!SslPolicyErrors.None.Equals(sslPolicyErrors))
			{
				// A name mismatch or a missing certificate is always rejected without a rebuild.
				if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != 0)
				{
					return false;
				}

				for (int i = 0; i < chain.ChainStatus.Length; i++)
				{
					// A chain whose only problem is OfflineRevocation is accepted. Any other
					// status forces an online rebuild over the entire chain, with a one-minute URL
					// timeout.
					if (chain.ChainStatus[i].Status != X509ChainStatusFlags.OfflineRevocation)
					{
						// enable revocation validation
						chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
						chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
						chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
						chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;

						// rebuild the chain to enable revocation checking and catch any errors once
						// again.
						if (!chain.Build((X509Certificate2)certificate))
						{
							return false; // error states
						}
					}
				}
			}
			return true; // no errors, or they've been validated
		};
	}
}
