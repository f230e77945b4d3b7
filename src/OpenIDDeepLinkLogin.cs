/*
 * Builds a ThirdPartyOpenIDUserInfo from deep-link data and hands it to subscribers of
 * GetUserCallback. Authorize copies each field from the data and stores the unit as partyName. It
 * then starts a coroutine on the UniRx main-thread dispatcher. That coroutine waits for the end of
 * the frame before raising the event. Errors go out through GetUserErrorCallback.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UniRx;
using Garmetor.Data;

public class OpenIDDeepLinkLogin : IThirdPartyLogin<ThirdPartyOpenIDUserInfo>
{
    public string partyName { get; private set; }
    
    public event Action<ThirdPartyOpenIDUserInfo> GetUserCallback;
    public event Action<string> GetUserErrorCallback;


    public void Authorize(DeepLinkOpenIDData data)
    {
        ThirdPartyOpenIDUserInfo userInfo = new ThirdPartyOpenIDUserInfo
        {
            name = data.name,
            gender = data.gender,
            birth = data.birth,
            email = data.email,
            guid = data.guid,
            claimedId = data.claimedId,
            schoolId = data.schoolId,
            unit = data.unit
        };

        // The party name is whatever unit the deep link carried, so it changes on every Authorize
        // call.
        partyName = data.unit;

        MainThreadDispatcher.StartCoroutine(DoAuthorize(userInfo));
    }

    private IEnumerator DoAuthorize(ThirdPartyOpenIDUserInfo user)
    {
        // Wait for a short delay before invoking the callback to make sure the UI is ready for accepting data.
        yield return new WaitForEndOfFrame();
        // Subscribers receive their own copy of the struct because it is a value type.
        GetUserCallback(user);
    }

    private void DummyError()
    {
        GetUserErrorCallback("dummy");
    }
}

/// <summary>
/// Holds the user fields taken from the deep link.
/// </summary>
public struct ThirdPartyOpenIDUserInfo
{
    public string name;
    public string gender;
    public string birth;
    public string email;
    public string guid;
    public string claimedId;
    public string schoolId;
    public string unit;

    /// <summary>
    /// Sets every field to an empty string rather than null, so readers can use
    /// string.IsNullOrEmpty or compare against an empty string.
    /// </summary>
    public void Clear()
    {
        name = string.Empty;
        gender = string.Empty;
        birth = string.Empty;
        email = string.Empty;
        guid = string.Empty;
        claimedId = string.Empty;
        schoolId = string.Empty;
        unit = string.Empty;
    }
}
