// The start scene (see Scene.cs), the hidden developer panel's controls (UGlobalParameters.hcp, made closed in
// SceneFurniture.cs): the toggles, fields and texts that its OnEnable, Show and export buttons read, as a plain uGUI
// panel, and its export buttons wired to the panel's own methods as the scene wires them (press NAME clicks them).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

static partial class Program
{
    static void LoadSceneDevPanel(List<GameObject> roots)
    {
        var hcp = roots.Find(r => r.name == "UGlobalParameters").GetComponent<UGlobalParameters>().hcp;
        var go = hcp.gameObject;
        hcp.myParent = (RectTransform)go.transform;
        hcp.cg = go.AddComponent<CanvasGroup>();
        hcp.fpsCounter = UIText(go, "FPS").GetComponent<Text>();
        hcp.tRenderToVray3 = DevToggle(go, "Render to VRay 3");
        hcp.tRenderToLuxcore = DevToggle(go, "Render to LuxCore");
        hcp.tgUseExpocorrection = DevToggle(go, "Use expocorrection");
        hcp.tgHideCutedMeshLightWhole = DevToggle(go, "Hide cut mesh light whole");
        hcp.renderConfigsList = UIObject(go, "RenderConfigs").AddComponent<Dropdown>();
        hcp.materialVersionsList = UIObject(go, "MaterialVersions").AddComponent<Dropdown>();
        hcp.ifLightsResult = UIInput(go, "LightsResult");
        hcp.i_projectURL = UIInput(go, "ProjectURL");
        UIButton(go, "SaveSceneObj", "Text", hcp.OnSaveIANUSObj);
        UIButton(go, "ExportToOBJ", "Text", hcp.ExportToOBJ);
        UIButton(go, "ExportToU3D", "Text", hcp.ExportToU3D);
        UIButton(go, "ResaveProjectXML", "Text", hcp.ResaveProjecttoXML);
        UIButton(go, "ExportLights", "Text", hcp.ExportLights);
        UIButton(go, "ExportObjects", "Text", hcp.ExportObjects);
        UIButton(go, "ExportLight", "Text", hcp.OnExportLight);
    }

    static Toggle DevToggle(GameObject parent, string name)
    {
        var toggle = UIObject(parent, name).AddComponent<Toggle>();
        UIText(toggle.gameObject, "Label").GetComponent<Text>().text = name;
        return toggle;
    }
}
