/*
 * Building objects from ObjectData: IObjFactoryAddOn adds to an object synchronously,
 * IObjAttribute updates it asynchronously, and ObjFactoryProcess names the build stages.
 */
using System;
using System.Threading.Tasks;
using Garmetor.Data;
using Garmetor.Module;
using UnityEngine;

public interface IObjFactoryAddOn
{
    void AddOn(GameObject gameObject, ObjectData objectData);
}

public enum ObjFactoryProcess
{
    General,
    Transform,
    Type,
    Material,
    Animation,
    Collider,
    Behaviour,
    Blockly,
}

public interface IObjAttribute
{
    Task ModifyAttr(GameObject gameObject, ObjectData objectData);
}
