/*
 * Provides type checks for Newtonsoft JToken values as extension methods, so they can be called on
 * a null token. Every predicate returns false for null except IsNullOrUndefined, which returns
 * true.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// 这边实作JToken，用扩展方法好像可读性比较高
/// </summary>
public static class JsonExtension
{
    public static bool JsonDataContainsKey(this JToken self, string key)
    {
        if (self == null)
            return false;

        if (!self.IsObject())
            return false;

        // The JObject indexer returns null only for an absent key; a key holding JSON null yields
        // a Null-typed token, so {"a":null} still reports true for "a".
        return self[key] != null;
    }

    public static bool IsNullOrUndefined(this JToken self)
    {
        if (self == null)
            return true;

        return self.Type == JTokenType.Null || self.Type == JTokenType.None || self.Type == JTokenType.Undefined;
    }

    public static bool IsBool(this JToken self)
    {
        return self != null && self.Type == JTokenType.Boolean;
    }

    public static bool IsInt(this JToken self)
    {
        return self != null && self.Type == JTokenType.Integer;
    }

    public static bool IsString(this JToken self)
    {
        return self != null && self.Type == JTokenType.String;
    }

    public static bool IsObject(this JToken self)
    {
        return self != null && self.Type == JTokenType.Object;
    }

    public static bool IsArray(this JToken self)
    {
        return self != null && self.Type == JTokenType.Array;
    }
}
