/*
 * Cache entry for one glTF resource, starting at one reference.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectCacheData
{
    public string resourceIndex = "";
    public int refCount = 1;
    public Dictionary<int, Texture2D> textureDictionary;
}
