/*
 * Drives a Google sign-in from a UI button and reports the resulting user profile or error through
 * events. Start initializes the shared GoogleAuthenticator once and wires the button. Each click
 * cancels any in-progress school or Apple login, disposes the previous request, and builds a new
 * one. CheckLoginStatus picks its action from currentStatus when subscribed, marks SigningIn
 * before authenticating, and resets to SignOut when the sequence completes or errors. On success
 * the authenticator's profile and token fields are copied into a ThirdPartyUserInfo; on failure
 * the message is logged and forwarded.
 */
using System;
using PolyToolkit;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class GoogleLogin : MonoBehaviour, IThirdPartyLogin<ThirdPartyUserInfo>
{
  private enum LoginStatus
  {
    SignOut,
    SigningIn
  }

  private const string clientId = "YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com";

  private const string clientSecret = "YOUR_GOOGLE_CLIENT_SECRET";

  private const string PLAYER_PREF_REFRESH_KEY_SUFFIX = "_PTOAuthRefreshKey_google";

  private CompositeDisposable disposableBag = new CompositeDisposable();

  /// <summary>
  /// Read by the subscription in AddListener to restyle the button; written only by
  /// CheckLoginStatus.
  /// </summary>
  private ReactiveProperty<LoginStatus> currentStatus = new ReactiveProperty<LoginStatus>(LoginStatus.SignOut);

  public Button btnLogin;

  /// <summary>
  /// Subscription of the latest login, kept so the next click or ClearRequest can dispose it;
  /// disposing fires DoOnCancel, which cancels the pending Google authentication.
  /// </summary>
  private IDisposable lastRequest;

  public string partyName => "google";

  public event Action<ThirdPartyUserInfo> GetUserCallback;

  public event Action<string> GetUserErrorCallback;

  private void Start()
  {
    if (!GoogleAuthenticator.IsInitialized)
    {
      GoogleAuthenticator.Initialize(new PolyAuthConfig(string.Empty, clientId, clientSecret));
    }
    AddListener();
  }

  private void AddListener()
  {
    currentStatus.Subscribe(delegate(LoginStatus status)
    {
      switch (status)
      {
        case LoginStatus.SignOut:
          BtnStyleSignOut();
          break;
        case LoginStatus.SigningIn:
          BtnStyleSigningIn();
          break;
      }
    }).AddTo(disposableBag);
    // Order matters: other providers are cancelled and the previous request disposed before
    // CreateRequest starts a new one, so only one authentication runs at a time.
    btnLogin.OnClickAsObservable().Do(delegate
    {
      DoCancelOtherLogin();
    }).Do(delegate
    {
      ClearRequest();
    }).Subscribe(delegate
    {
      CreateRequest(currentStatus);
    })
      .AddTo(disposableBag);
  }

  public void ClearRequest()
  {
    lastRequest?.Dispose();
  }

  private void CreateRequest(ReactiveProperty<LoginStatus> status)
  {
    lastRequest = CheckLoginStatus(status).DoOnCancel(delegate
    {
      DoCancelLogin();
    }).Subscribe(delegate
    {
      RequestSuccessHandler();
    }, delegate (Exception e)
    {
      RequestFailHandler(e.Message);
    });
  }

  private IObservable<Unit> CheckLoginStatus(ReactiveProperty<LoginStatus> status)
  {
    // Defer reads status at subscription time. DoOnTerminate does not run on disposal, so a click
    // during a pending sign-in leaves status at SigningIn, and the new request takes the second
    // branch: cancel, then log in again.
    return Observable.Defer(delegate
    {
      switch (status.Value)
      {
        case LoginStatus.SignOut:
          currentStatus.Value = LoginStatus.SigningIn;
          return Login();
        case LoginStatus.SigningIn:
          // CancelLogin completes immediately, so Concat starts Login right after the
          // cancellation.
          return Observable.Concat(CancelLogin(), Login());
        default:
          return CancelLogin();
      }
    }).DoOnTerminate(delegate
    {
      currentStatus.Value = LoginStatus.SignOut;
    });
  }

  private IObservable<Unit> Login()
  {
    return Observable.Create(delegate (IObserver<Unit> observer)
    {
      // Success emits one Unit and completes; failure raises an error whose message CreateRequest
      // hands to RequestFailHandler.
      GoogleAuthenticator.Instance.Authenticate(immediate: true, delegate (PolyStatus result)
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
      return Disposable.Create(delegate
      {
      });
    });
  }

  private IObservable<Unit> CancelLogin()
  {
    return Observable.Create(delegate (IObserver<Unit> observer)
    {
      DoCancelLogin();
      observer.OnCompleted();
      return Disposable.Create(delegate
      {
      });
    });
  }

  private void DoCancelLogin()
  {
    // Checking IsInitialized first avoids touching Instance before Initialize, and cancellation is
    // attempted only while authenticating.
    if (GoogleAuthenticator.IsInitialized && GoogleAuthenticator.Instance.IsAuthenticating)
    {
      GoogleAuthenticator.Instance.CancelAuthentication();
    }
  }

  private void DoCancelOtherLogin()
  {
    if (ISchoolAuthenticator.IsInitialized && ISchoolAuthenticator.Instance.IsAuthenticating)
    {
      ISchoolAuthenticator.Instance.CancelAuthentication();
    }
    if (AppleAuthenticator.IsInitialized && AppleAuthenticator.Instance.IsAuthenticating)
    {
      AppleAuthenticator.Instance.CancelAuthentication();
    }
  }

  private void RequestSuccessHandler()
  {
    // Every field is read from the authenticator after its successful callback; thirdParty matches
    // partyName.
    ThirdPartyUserInfo obj = new ThirdPartyUserInfo
    {
      userId = GoogleAuthenticator.Instance.UserId,
      userName = GoogleAuthenticator.Instance.UserName,
      userEmail = GoogleAuthenticator.Instance.UserEmail,
      userIconUrl = GoogleAuthenticator.Instance.UserIconUrl,
      accessToken = GoogleAuthenticator.Instance.AccessToken,
      refreshToken = GoogleAuthenticator.Instance.RefreshToken,
      thirdParty = "google"
    };
    this.GetUserCallback?.Invoke(obj);
  }

  private void RequestFailHandler(string msg)
  {
    Debug.LogWarning(msg);
    this.GetUserErrorCallback?.Invoke(msg);
  }

  private void BtnStyleSignOut()
  {
  }

  private void BtnStyleSigningIn()
  {
  }

  private void OnDestroy()
  {
    // Ends the button and status subscriptions; lastRequest is not part of this bag.
    disposableBag.Dispose();
  }

  private bool HasExistRefreshToken()
  {
    return PlayerPrefs.HasKey("_PTOAuthRefreshKey_google");
  }
}
