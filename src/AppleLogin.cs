/*
 * Runs an Apple sign-in from one button through UniRx streams. Start initializes the shared
 * AppleAuthenticator once, then wires the button: each click cancels any login in progress on the
 * other authenticators, disposes the previous request and builds a new one from the current
 * status. On success the authenticator's user and token values go to GetUserCallback as a
 * ThirdPartyAppleUserInfo; on failure the message is logged and passed to GetUserErrorCallback.
 * All subscriptions live in disposableBag until OnDestroy.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class AppleLogin : MonoBehaviour, IThirdPartyLogin<ThirdPartyAppleUserInfo>
{
	public string partyName => "apple";

	private enum LoginStatus
	{
		SignOut,
		SigningIn,
	}

	public event Action<ThirdPartyAppleUserInfo> GetUserCallback;

	public event Action<string> GetUserErrorCallback;

	CompositeDisposable disposableBag = new CompositeDisposable();
	/// <summary>
	/// SignOut means idle; it becomes SigningIn when a login starts and returns to SignOut once the
	/// request completes or errors.
	/// </summary>
	ReactiveProperty<LoginStatus> currentStatus = new ReactiveProperty<LoginStatus>(LoginStatus.SignOut);
	IDisposable lastRequest;

	const string clientId = "YOUR_APPLE_CLIENT_ID";
	const string teamId = "YOUR_APPLE_TEAM_ID";
	const string keyid = "YOUR_APPLE_KEY_ID";
	const string privateKey = "YOUR_APPLE_PRIVATE_KEY";

	public Button btnLogin;

	void Start()
	{
		// Initialize asserts it is called only once, so a second AppleLogin reuses the
		// authenticator already created.
		if (!AppleAuthenticator.IsInitialized)
		{
			AppleAuthenticator.Initialize(new AppleAuthConfig(clientId, teamId, keyid, privateKey));
		}

		AddListener();
	}

	void AddListener()
	{
		currentStatus.Subscribe(status =>
		{
			switch (status)
			{
				case LoginStatus.SignOut:
					BtnStyleSignOut();
					break;
				case LoginStatus.SigningIn:
					BtnStyleSigningIn();
					break;
				default:
					break;
			}
		}).AddTo(disposableBag);

		btnLogin.OnClickAsObservable()
			.Do(_ => DoCancelOtherLogin())
			.Do(_ => ClearRequest())
			.Subscribe(_ => CreateRequest(currentStatus))
			.AddTo(disposableBag);
	}

	public void ClearRequest()
	{
		lastRequest?.Dispose();
	}

	const string PLAYER_PREF_REFRESH_KEY_SUFFIX = "_PTOAuthRefreshKey_apple";

	void CreateRequest(ReactiveProperty<LoginStatus> status)
	{
		// If the request is disposed before it finishes, DoOnCancel stops the pending Apple
		// authentication, so a replaced request does not leave a login open.
		lastRequest = CheckLoginStatus(status)
			.DoOnCancel(() => DoCancelLogin())
			.Subscribe(_ => RequestSuccessHandler(), e => RequestFailHandler(e.Message));
	}

	IObservable<Unit> CheckLoginStatus(ReactiveProperty<LoginStatus> status)
	{
		// Defer reads status.Value when the request is subscribed, not when it is built. From
		// SignOut it marks SigningIn and logs in; if a disposed login left the status at
		// SigningIn, it cancels that login before starting a new one.
		return Observable.Defer(() =>
		{
			switch (status.Value)
			{
				case LoginStatus.SignOut:
					currentStatus.Value = LoginStatus.SigningIn;
					return Login();
				case LoginStatus.SigningIn:
					return Observable.Concat(CancelLogin(), Login());
				default:
					return CancelLogin();
			}
		}).DoOnTerminate(() =>
		{
			currentStatus.Value = LoginStatus.SignOut;
		});

	}

	IObservable<Unit> Login()
	{
		return Observable.Create<Unit>(observer =>
		{
			// Interactive login; the callback turns the PolyStatus into one value plus completion,
			// or an error carrying its message.
			AppleAuthenticator.Instance.Authenticate(true, result =>
			{
				if (result.ok)
				{
					observer.OnNext(Unit.Default);
					observer.OnCompleted();
				}
				else
				{
					observer.OnError(new Exception(result.errorMessage));
				}
			});


			return Disposable.Create(() =>
			{

			});
		});
	}



	IObservable<Unit> CancelLogin()
	{
		return Observable.Create<Unit>(observer =>
		{
			DoCancelLogin();
			observer.OnCompleted();

			return Disposable.Create(() =>
			{

			});
		});
	}

	void DoCancelLogin()
	{
		if (AppleAuthenticator.IsInitialized &&
			AppleAuthenticator.Instance.IsAuthenticating)
		{
			AppleAuthenticator.Instance.CancelAuthentication();
		}
	}

	void DoCancelOtherLogin()
	{
		if (GoogleAuthenticator.IsInitialized &&
			GoogleAuthenticator.Instance.IsAuthenticating)
		{
			GoogleAuthenticator.Instance.CancelAuthentication();
		}

		if (ISchoolAuthenticator.IsInitialized &&
			ISchoolAuthenticator.Instance.IsAuthenticating)
		{
			ISchoolAuthenticator.Instance.CancelAuthentication();
		}

	}

	void RequestSuccessHandler()
	{
		// Read after success, so the values belong to the login that just finished; names and
		// email are null when no profile is present.
		var lsPlayerUserInfo = new ThirdPartyAppleUserInfo
		{
			firstName = AppleAuthenticator.Instance.UserFirstName,
			lastName = AppleAuthenticator.Instance.UserLastName,
			email = AppleAuthenticator.Instance.UserEmail,
			authCode = AppleAuthenticator.Instance.AuthCode,
			accessToken = AppleAuthenticator.Instance.AccessToken,
			refreshToken = AppleAuthenticator.Instance.RefreshToken,
			idToken = AppleAuthenticator.Instance.IdToken,
			thirdParty = partyName
		};
		GetUserCallback?.Invoke(lsPlayerUserInfo);
	}

	void RequestFailHandler(string msg)
	{
		Debug.LogWarning(msg);
		GetUserErrorCallback?.Invoke(msg);
	}

	void BtnStyleSignOut()
	{
	}

	void BtnStyleSigningIn()
	{
	}


	void OnDestroy()
	{
		disposableBag.Dispose();
	}

	bool HasExistRefreshToken()
	{
		return PlayerPrefs.HasKey(PLAYER_PREF_REFRESH_KEY_SUFFIX);
	}
}
