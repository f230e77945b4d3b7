/*
 * Plain holder pairing an image string, a link and an optional sprite.
 */
using UnityEngine;

public class AdvertiseData
{
    public string img;
    public string url;
    public Sprite sprite;

}
