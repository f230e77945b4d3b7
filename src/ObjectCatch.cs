/*
 * Pairs an ObjectData with its GameObject; it carries no behaviour.
 */
using UnityEngine;

public class ObjectCatch
{
    public Garmetor.Data.ObjectData objectData;
    public GameObject gameObject;
}
