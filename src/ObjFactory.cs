/*
 * Builds a scene object from its data through one lazily created factory. The first read of
 * Instance creates the factory and runs SetUp, which picks the editor add-on and fills the
 * attribute list in a fixed order. Create awaits each attribute modifier in that order, then
 * applies the active flag, and runs the add-on last so that it sees the fully configured object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Threading.Tasks;

public class ObjFactory
{
    private static ObjFactory instance;
    static public ObjFactory Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ObjFactory();
                // SetUp runs only here; calling it again would append a second copy of every
                // attribute to the list.
                instance.SetUp();
            }
            return instance;
        }
    }
    private IObjFactoryAddOn objFactoryAddOn;

    private readonly List<IObjAttribute> objAttributes = new List<IObjAttribute>();

    public void SetUp()
    {
        objFactoryAddOn = new ObjFactoryAddOnEditor();
        objAttributes.Add(new GeneralAttribute());
        objAttributes.Add(new TransformAttribute(0));
        objAttributes.Add(new TypeAttribute());
        objAttributes.Add(new LayerAttribute());
        objAttributes.Add(new ColliderAttribute());
        objAttributes.Add(new BlocklyAttribute());
    }
    
    public async Task Create(Garmetor.Data.ObjectData objectData, GameObject obj)
    {
        foreach (var objAttribute in objAttributes)
        {
            await objAttribute.ModifyAttr(obj, objectData);

        }
        obj.SetActive(objectData.generalAttr.active);
        objFactoryAddOn.AddOn(obj, objectData);
    }

    public void SetTransformAttribute(int transAttr)
    {
        foreach (var objAttribute in objAttributes)
        {
            // This is an exact type match, so a subclass of TransformAttribute would not be
            // updated; every matching entry receives the mode.
            if (objAttribute.GetType() == typeof(TransformAttribute))
            {
                (objAttribute as TransformAttribute).screen_mode = transAttr;
            }
        }
    }
}
