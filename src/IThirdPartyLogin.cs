/*
 * A named login provider that reports a user or an error string through events.
 */
using System;

public interface IThirdPartyLogin<T>
{
    string partyName { get; }
    event Action<T> GetUserCallback;
    event Action<string> GetUserErrorCallback;
}
