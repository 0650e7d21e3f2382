// The start scene (see Scene.cs), the hidden developer panel's controls (UGlobalParameters.hcp, made closed in
// SceneManagers.cs): the toggles, fields and texts that its OnEnable, Show and buttons read, as a plain uGUI panel, and
// its buttons wired to the panel's own methods as the scene wires them (press NAME clicks them); the tools its buttons
// open (the autodesigner, the apartment selector, the communications' edit mode, the colour schemes) as plain windows;
// VR: URGui's VR button (locked unless the tariff has editor.VR), VRManager and its rig (a plain object with a camera:
// the headset is a device, not rebuilt).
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
        UIButton(go, "ImportLight", "Text", hcp.OnImportLight);
        hcp.i_projectURL.onSubmit.AddListener(hcp.StartLoadNewProject);
        UIInput(go, "MovePlan").onSubmit.AddListener(hcp.MovePlan);   // "x,y,z"
        UIButton(go, "RotatePlanCV", "Text", hcp.RotatePlanCV);
        UIButton(go, "RotatePlanCCV", "Text", hcp.RotatePlanCCV);
        UIButton(go, "FlipPlanByX", "Text", hcp.FlipPlanByX);
        UIButton(go, "FlipPlanByY", "Text", hcp.FlipPlanByY);
        UIButton(go, "FlipPlanBySelectedWall", "Text", hcp.FlipPlanBySelectedWall);
        UIButton(go, "DropBrokenFurniture", "Text", hcp.DropBrokenFurniture);
        hcp.objectInfoOut = UIText(go, "ObjectInfo").GetComponent<Text>();
        UIButton(go, "CalculateSelectedInfo", "Text", hcp.OnCalculateSelectedInfo);
        UIButton(go, "Test", "Text", hcp.OnTestPress);
        UIButton(go, "Autodesigner", "Text", hcp.OnAutodesignerPress);
        UIButton(go, "AppSelector", "Text", hcp.ShowAppSelector);
        UIButton(go, "ComunicationEditMode", "Text", hcp.OnEnableComunicationEditMode);
        UIButton(go, "FlatColorSets", "Text", hcp.ShowFlatColorSets);
        hcp.furnitureList = UIObject(go, "FurnitureList");
        hcp.furnitureList.SetActive(false);
        hcp.selectFurnButton = UIButton(hcp.furnitureList, "SelectFurn", "Text", () => { }).GetComponent<Button>();
        hcp.selectFurnButton.gameObject.AddComponent<GUIElementSetter>();
        hcp.selectFurnButton.gameObject.SetActive(false);
        UIButton(go, "ShowFurnList", "Text", hcp.ShowFurnList);
        UIButton(hcp.furnitureList, "CloseFurnList", "Text", hcp.CloseFurnList);

        var tools = new GameObject("DevTools", typeof(RectTransform));   // the windows the panel's tools open, closed
        roots.Add(tools);
        var selector = UIObject(tools, "ApartmentSelector");
        selector.SetActive(false);
        hcp.apSelector = selector.AddComponent<ApartmentSelector>();
        hcp.apSelector.colImage = UIObject(selector, "Color").AddComponent<Image>();
        hcp.apSelector.selectButton = UIButton(selector, "StartSelect", "Text", hcp.apSelector.StartSelect);
        hcp.apSelector.endText = UIText(selector, "EndText");
        hcp.apSelector.roomName = UIText(selector, "RoomName");
        hcp.apSelector.roomName.AddComponent<GUIElementSetter>();
        hcp.apSelector.roomName.SetActive(false);
        UIButton(selector, "ApplyColorToRooms", "Text", hcp.apSelector.ApplyColorToRooms);
        UIButton(selector, "CloseAppSelector", "Text", hcp.CloseAppSelector);

        hcp.comunicationControl = UIObject(tools, "CommunicationControl");
        hcp.comunicationControl.SetActive(false);
        var communications = hcp.comunicationControl.AddComponent<CommunicationEditManager>();
        communications.btnAddLine = UIButton(hcp.comunicationControl, "AddLine", "Text", communications.StartAddLine).GetComponent<Button>();
        communications.lineUISource = UIText(hcp.comunicationControl, "Line");
        communications.lineUISource.SetActive(false);
        communications.mtGofra = new Material(Shader.Find("Standard"));

        hcp.flatColorsManager = UIObject(tools, "FlatColorSets").AddComponent<FlatColorSetsManager>();
        hcp.flatColorsManager.gameObject.SetActive(false);
        UIButton(hcp.flatColorsManager.gameObject, "CloseFlatColorManager", "Text", hcp.CloseFlatColorManager);

        var autodesign = UIObject(tools, "AutodesignManager").AddComponent<AutodesignManager>();
        autodesign.goUI = UIObject(autodesign.gameObject, "AutodesignWindow");
        autodesign.goUI.SetActive(false);
        autodesign.goProject = DevCard(autodesign.goUI, "ProjectCard");
        autodesign.goFlatInfo = UIObject(autodesign.goUI, "FlatInfo");
        autodesign.goFlatInfo.SetActive(false);
        autodesign.goRoom = DevCard(autodesign.goFlatInfo, "RoomCard");
        autodesign.goFlatSep = DevCard(autodesign.goFlatInfo, "FloorCaption");
        autodesign.ifDesignProjectUrl = UIInput(autodesign.goUI, "DesignProjectUrl");
        UIButton(autodesign.goUI, "ApplyDesignFromUrl", "Text", autodesign.ApplyDesignFromUrl);

        var vr = UIObject(tools, "VRManager").AddComponent<VRManager>();
        vr.vrRigid = new GameObject("VRRig");
        vr.vrRigid.transform.SetParent(tools.transform, false);
        vr.vrRigid.SetActive(false);
        var rig = vr.vrRigid.AddComponent<VRRigController>();
        rig.goCamera = new GameObject("VRCamera");
        rig.goCamera.transform.SetParent(vr.vrRigid.transform, false);
        rig.goCamera.transform.localPosition = new Vector3(0.2f, 1.6f, 0.1f);
        rig.goCamera.AddComponent<Camera>();
        var urGui = roots.Find(r => r.name == "URGui").GetComponent<URGui>();
        var vrButton = UIButton(urGui.gameObject, "VRButton", "Text", urGui.OnVRClick);
        var vrLock = vrButton.AddComponent<LockedElementController>();   // the tariff's option locks it, as the scene's locked buttons
        vrLock.alias = "editor.VR";
        vrLock.graphicToLock = vrButton.GetComponent<Button>();
        vrLock.myGraphic = UIObject(vrButton, "Locked");
    }

    // a card template (closed) with its button and the "Name" text its GUIElementSetter fills
    static GameObject DevCard(GameObject parent, string name)
    {
        var card = UIObject(parent, name);
        card.SetActive(false);
        card.AddComponent<GUIElementSetter>().shouldCollectElements = true;
        UIButton(card, "Button", "Name", () => { });
        return card;
    }

    static Toggle DevToggle(GameObject parent, string name)
    {
        var toggle = UIObject(parent, name).AddComponent<Toggle>();
        UIText(toggle.gameObject, "Label").GetComponent<Text>().text = name;
        return toggle;
    }
}
