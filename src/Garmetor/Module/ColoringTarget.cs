/*
 * Swaps the main texture of one named material on one named child mesh, restores it later, and
 * converts its settings to and from JSON. Setup fills the names, Go saves the current texture in
 * originTexture before setting newTexture, and Dispose puts originTexture back, so Dispose only
 * has an effect after a Go that found its material. Bake and Setup remove and re-add the "
 * (Instance)" suffix that Unity gives materials reached through renderer.materials.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Garmetor.Module
{
    public class ColoringTarget : ModuleBase
    {
        public string objID = "";
        public string meshName = "";
        public string materialName = "";
        public Texture newTexture;
        public Texture originTexture;

        public override void Init()
        {

        }

        public override void Go()
        {
            Renderer[] renderers = GetComponentsInChildren<Renderer>();

            if (newTexture == null)
            {
                return;
            }

            foreach (Renderer renderer in renderers)
            {
                if (renderer.gameObject.name == meshName)
                {
                    // renderer.materials yields per-renderer material instances named like "Body
                    // (Instance)", which is why materialName carries that suffix.
                    foreach (Material material in renderer.materials)
                    {
                        if (material.name == materialName)
                        {
                            originTexture = material.GetTexture("_MainTex");
                            material.SetTexture("_MainTex", newTexture);
                            return;
                        }
                    }
                    // Only the first renderer named meshName is searched, and returning here means
                    // a later renderer with the same name is never tried.
                    return;
                }
            }
        }

        public override void Dispose()
        {
            Renderer[] renderers = GetComponentsInChildren<Renderer>();

            if (originTexture == null)
            {
                return;
            }

            foreach (Renderer renderer in renderers)
            {
                if (renderer.gameObject.name == meshName)
                {
                    foreach (Material material in renderer.materials)
                    {
                        if (material.name == materialName)
                        {
                            material.SetTexture("_MainTex", originTexture);
                            return;
                        }
                    }
                    return;
                }
            }
        }

        public override JObject Bake()
        {
            JObject root = new JObject();

            root.Add("name", "coloring_target");
            root.Add("obj_id", objID);
            root.Add("mesh_name", meshName);
            // Example: "Body (Instance)" is stored as "Body", and Setup turns it back into "Body
            // (Instance)".
            root.Add("material_name", materialName.Replace(" (Instance)", ""));

            return root;
        }

        public override void Setup(JObject josn)
        {
            // A missing key makes the JObject indexer return null, so ToString throws here.
            string objID = josn["obj_id"].ToString();
            string meshName = josn["mesh_name"].ToString();
            string materialName = josn["material_name"].ToString();

            this.objID = objID;
            this.meshName = meshName;
            this.materialName = materialName + " (Instance)";
        }
    }
}
