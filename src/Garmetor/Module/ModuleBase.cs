/*
 * Base for attachable modules, with a factory that picks a concrete component from the JSON "name"
 * field, adds it to the object and configures it from the same JSON. Every module adds itself to
 * ModuleRegister in Start and removes itself in OnDestroy.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

namespace Garmetor.Module
{
    public abstract class ModuleBase : MonoBehaviour
    {
        public static ModuleBase Review(GameObject obj, JObject moduleJson)
        {
            // JObject returns null for a missing key, so JSON without a "name" field throws here.
            string moduleName = moduleJson["name"].ToString();
            if(moduleName == "coloring_target") {
                ColoringTarget c = obj.AddComponent<ColoringTarget>();
                // Setup runs right after AddComponent, before Unity calls Start, so the module is
                // configured before it registers.
                c.Setup(moduleJson);
                return c;
            }
            if (moduleName == "quiz") {
                Quiz component = obj.AddComponent<Quiz>();
                component.Setup(moduleJson);
                return component;
            }
            else if (moduleName == "iot") {
                IOT iot = obj.AddComponent<IOT>();
                iot.Setup(moduleJson);
                return iot;
            }
            else if (moduleName == "point_card") {
                PointCard pointCard = obj.AddComponent<PointCard>();
                pointCard.Setup(moduleJson);
                return pointCard;
            }
            else if (moduleName == "scratch_card")
            {
                ScratchCard scratchCard = obj.AddComponent<ScratchCard>();
                scratchCard.Setup(moduleJson);
                return scratchCard;
            }
            // Unknown names add no component and return null.
            return null;
        }

        /// <summary>
        /// Subclasses that override Start or OnDestroy must call the base versions, or the registry
        /// count no longer matches the live modules.
        /// </summary>
        protected virtual void Start()
        {
            ModuleRegister.Instance.RegisteModule(this);
        }

        protected virtual void OnDestroy()
        {
            ModuleRegister.Instance.RemoveModule(this);
        }

        public abstract void Init();
        
        public abstract void Go();

        public abstract void Dispose();

        public abstract void Setup(JObject josn);

        public abstract JObject Bake();
    }
}
