/*
 * Checks the material library and the applying of materials, with the test host's server as the
 * material store. The first test copies an online material into the user's library, edits it,
 * saves it, reloads it from the server and deletes it, checking the server record after each step.
 * The second test drops a library material on one slot of a two-slot renderer and checks the slot
 * and the serialised record. It then drives the 2D material editor's render-queue dropdown for a
 * selected image. Global state the tests touch is restored in a finally block: the selection, its
 * listeners and the manager's cookies.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Section 8 of the jobs: the material library and applying materials.
/// </summary>
public class MaterialTests : ProgramTest
{
    /// <summary>
    /// One shared client downloads the uploaded texture files.
    /// </summary>
    private static readonly HttpClient http = new HttpClient();

    /// <summary>
    /// Reads the server's stored record for a material id. The as cast gives null when the entry is
    /// not a JObject, and the deletion check waits for that null.
    /// </summary>
    private static JObject ServerMaterial(string id)
    {
        return TestHost.Server.Store.Materials[id] as JObject;
    }

    [Fact]
    public void TheMaterialLibraryCopiesEditsReloadsAndDeletesUserMaterials()
    {
        TestUser.SignIn("mat");
        CloudService.Instance.SetUp();
        // What the home page loads, and the window's restore before it lists them.
        TestHost.Await(MaterialManager.Instance.SetUp());
        TestHost.Await(MaterialManager.Instance.RestoreMaterials());
        // Only online entries are kept, in their list order, which the next line expects to be Red
        // then Gold.
        List<MaterialManager.MaterialCatch> online = MaterialManager.Instance.materialCatches.Where(c => c.source == MaterialManager.MaterialSource.Online).ToList();
        Assert.Equal(new[] { "Red", "Gold" }, online.Select(c => c.materialData.name).ToArray());
        Assert.NotNull(online[1].materialData.material);
        Assert.NotNull(online[1].materialData.previewTex);

        // Copy Gold into the user's own library (the window's duplicate button).
        MaterialManager.MaterialCatch mine = TestHost.Await(MaterialManager.Instance.AddSettingMaterialData(online[1].materialData));
        // The copy gets its own id, and the server stores it under the signed-in user.
        string id = mine.materialData.id;
        Assert.Equal(User.Instance.ID, (string)ServerMaterial(id)["user_id"]);

        // Edit its colour and give it a texture, then save (the modify panel's OK button).
        Material edited = MaterialSerializer.GenerateMaterial(mine.materialData);
        edited.SetColor("_Color", Color.blue);
        edited.SetTexture("_MainTex", new Texture2D(4, 4));
        // Writes the edited colour and texture back into the copy's data; the manager is then told
        // about the update so that it reaches the server.
        TestHost.Await(MaterialSerializer.UpdateMaterialData(edited, mine.materialData, true));
        MaterialManager.Instance.UpdateMaterialData(mine.materialData);
        // Blue is stored as RGBA components, 0,0,1,1, under the _Color key.
        TestHost.RunUntil(() => ServerMaterial(id)["properties"].Any(p => (string)p["key"] == "_Color" && (string)p["value"] == "0,0,1,1"));
        string textureUrl = (string)ServerMaterial(id)["properties"].First(p => (string)p["key"] == "_MainTex")["value"];
        Texture2D texture = new Texture2D(1, 1);
        // The texture is stored as a URL; downloading and decoding it must give back the 4 by 4
        // image.
        Assert.True(texture.LoadImage(http.GetByteArrayAsync(textureUrl).GetAwaiter().GetResult()));
        Assert.Equal(4, texture.width);

        // Reloaded from the server, it comes back as the user's, with the edit.
        TestHost.Await(MaterialManager.Instance.SetUp());
        TestHost.Await(MaterialManager.Instance.RestoreMaterials());
        MaterialManager.MaterialCatch reloaded = MaterialManager.Instance.materialCatches.Single(c => c.materialData.id == id);
        Assert.Equal(MaterialManager.MaterialSource.User, reloaded.source);
        Assert.Equal(Color.blue, reloaded.materialData.material.GetColor("_Color"));
        Assert.NotNull(reloaded.materialData.material.GetTexture("_MainTex"));

        // Deleting: an online material stays; the user's goes from the list and the server.
        MaterialManager.Instance.DeleteUserMaterialData(new List<string> { id, "online-material-red" }, false);
        TestHost.RunUntil(() => ServerMaterial(id) == null);
        Assert.Equal(new[] { "Red", "Gold" }, MaterialManager.Instance.materialCatches.Select(c => c.materialData.name).ToArray());
    }

    [Fact]
    public void DroppingAMaterialOnAModelSlotAppliesItAndImagesSwitchOpaqueAndTransparent()
    {
        TestUser.SignIn("mat");
        TestHost.Await(MaterialManager.Instance.SetUp());
        TestHost.Await(MaterialManager.Instance.RestoreMaterials());
        MaterialData gold = MaterialManager.Instance.materialCatches.First(c => c.materialData.name == "Gold").materialData;

        // A model whose renderer has two slots; the option of its second slot gets Gold dropped on it.
        GameObject model = new GameObject("Model");
        MeshRenderer renderer = model.AddComponent<MeshRenderer>();
        Material body = new Material(Shader.Find("Standard"));
        Material trim = new Material(Shader.Find("Standard"));
        renderer.sharedMaterials = new[] { body, trim };
        // The cookie points at slot 1 of mesh 0, the trim; applyData starts as a record of the
        // trim itself.
        MaterialManager.ModelMaterialCookie cookie = new MaterialManager.ModelMaterialCookie
        {
            gameObject = model, renderer = renderer, meshIndex = 0, primitiveIndex = 1, material = trim,
            applyData = MaterialSerializer.RecordMaterial(trim)
        };
        MaterialManager.Instance.modelMaterialCookies.Add(cookie);
        MaterialOption option = new GameObject("MaterialOption", typeof(RectTransform)).AddComponent<MaterialOption>();
        MainScene.FillWidgets(option);
        option.draggableItemReceiver = option.gameObject.AddComponent<DraggableItemReceiver>();
        option.Setup(cookie, trim, "Trim");
        GameObject card = new GameObject("MaterialCard", typeof(RectTransform));
        // The card is kept inactive; only its MaterialItem data is read by the drop.
        card.SetActive(false);
        MaterialItem item = card.AddComponent<MaterialItem>();
        MainScene.FillWidgets(item);
        item.materialData = gold;
        option.draggableItemReceiver.Receive(card.AddComponent<DraggableItemMaterialCard>(), null);

        // Slot 0 keeps the very same body material; only slot 1 changes.
        Assert.Same(body, renderer.sharedMaterials[0]);
        Assert.Equal(gold.material.GetColor("_Color"), renderer.sharedMaterials[1].GetColor("_Color"));
        Assert.Same(gold, cookie.applyData);
        JArray saved = MaterialManager.Instance.SerializeMaterial(model);
        // The model serialises to one entry linking mesh 0, primitive 1 and Gold's id.
        Assert.Equal(new JObject { { "mesh_idx", 0 }, { "primitive_idx", 1 }, { "material_idx", gold.id } }.ToString(), saved.Single().ToString());

        // A selected 2D image on the two-faced shader: opaque (2450) or transparent (3000).
        GameObject image = new GameObject("Image");
        SpriteRenderer sprite = image.AddComponent<SpriteRenderer>();
        // Starts transparent, with queue 3000 and the transparent flag true, which is why the
        // dropdown below opens on entry 1.
        sprite.material = new Material(Shader.Find("Garmetor/DoubleFace")) { renderQueue = 3000 };
        ObjectData data = new ObjectData();
        data.typeAttr = new JObject { { "transparent", true } };
        image.AddComponent<ObjTag>().objectData = data;
        GameObject locked = new GameObject("Locked");
        locked.AddComponent<SpriteRenderer>().material = new Material(Shader.Find("Standard"));
        // Only the inspector section listens to this selection here.
        var selectionListeners = Engine.EngineSelection.OnSelectChange;
        Engine.EngineSelection.OnSelectChange = null;
        try
        {
            Engine.EngineSelection.AddObj(image);
            MaterialEditor2D editor = NewEditor();
            Assert.Equal(new object[] { 2, 1, true }, new object[] { editor.RenderQueueDropdown.options.Count, editor.RenderQueueDropdown.value, editor.RenderQueueDropdown.interactable });
            // Entry 0 sets queue 2450 and clears the transparent flag; entry 1 restores 3000 and
            // the flag.
            editor.RenderQueueDropdown.value = 0;
            Assert.Equal(2450, sprite.material.renderQueue);
            Assert.False((bool)data.typeAttr["transparent"]);
            editor.RenderQueueDropdown.value = 1;
            Assert.Equal(3000, sprite.material.renderQueue);
            Assert.True((bool)data.typeAttr["transparent"]);

            // Any other shader: one fixed entry, not to be changed.
            Engine.EngineSelection.RemoveObj(image);
            Engine.EngineSelection.AddObj(locked);
            MaterialEditor2D fixedEditor = NewEditor();
            Assert.Equal(new object[] { 1, false }, new object[] { fixedEditor.RenderQueueDropdown.options.Count, fixedEditor.RenderQueueDropdown.interactable });
        }
        finally
        {
            Engine.EngineSelection.RemoveObj(image);
            Engine.EngineSelection.RemoveObj(locked);
            Engine.EngineSelection.OnSelectChange = selectionListeners;
            MaterialManager.Instance.modelMaterialCookies.Remove(cookie);
        }
    }

    /// <summary>
    /// The inspector's 2D material section for the selected object, started.
    /// </summary>
    private static MaterialEditor2D NewEditor()
    {
        // Fills the editor's widgets, then runs frames until its render-queue dropdown has
        // options. The editor fills the dropdown after creation rather than at construction.
        MaterialEditor2D editor = new GameObject("MaterialEditor2D", typeof(RectTransform)).AddComponent<MaterialEditor2D>();
        MainScene.FillWidgets(editor);
        editor.removeMeFromActiveEditorWhenDestroyed = new List<GameObject>();
        TestHost.RunUntil(() => editor.RenderQueueDropdown.options.Count > 0);
        return editor;
    }
}
