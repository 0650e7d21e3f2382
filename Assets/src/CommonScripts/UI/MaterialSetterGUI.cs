using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The surface (object part) clicked in 3D and its materials: which part is selected, the list of its
// surfaces for the material panels, and applying a lot or a changed material to a surface.
public class MaterialSetterGUI : MonoBehaviour {

    /// <summary>
    /// The instance that woke last; every static helper returns early while it is null.
    /// </summary>
    public static MaterialSetterGUI handler;

    public MaterialsUIModule materialUIModule;
    public PanoramaUI panoramaUI;

    public POPObjectPart clickedGO;
    public MaterialSetter matSet;
    public List<ChangeMatContainer> mats = new List<ChangeMatContainer>();
    public List<GroupElementContainer> elementGroups = new List<GroupElementContainer>();
    public ChangeMatContainer currentSurfs;
    public Lot lastClickedLot;
    // while set, a material applied to a surface goes to the same surface of every object of the same lot
    public bool updateAnalog = false;

    // a replaceable element group of a furniture: its caption, the element set now and the elements to choose from
    public class GroupElementContainer
    {
        public string caption;
        public Element curr;
        public List<Element> subGroups = new List<Element>();
    }

    public static POPObjectPart ClickedGO => handler != null ? handler.clickedGO : null;

    void Awake()
    {
        handler = this;
    }

    public static void ShowMaterialForGO(POPObjectPart part)
    {
        if (part != null)
            ShowMaterialForGO(part.gameObject);
    }

    // Selects the object part, reads its surfaces and shows its settings; the part gets "OnSelectIn3D" when it was
    // not the selected one (or when forced), withChildren lists the surfaces of the whole hierarchy (a group's furniture).
    public static void ShowMaterialForGO(GameObject go, bool force = false, bool withChildren = false)
    {
        if (handler == null || go == null)
            return;
        POPObjectPart part = go.GetPOPObjectPart();
        if (part == null)
            return;

        // Worked out before clickedGO is overwritten, so the previous part gets OnDeselectIn3D
        // before the new one is stored.
        bool changed = handler.clickedGO != part;
        if (changed && handler.clickedGO != null)
            handler.clickedGO.SendMessage("OnDeselectIn3D", SendMessageOptions.DontRequireReceiver);

        handler.clickedGO = part;
        MaterialGUI.clickedGO = part.gameObject;   // the clicked part as the first commit's readers take it (the developer panel's info)
        // This may be null. UpdateMats then falls back to the first MaterialSetter it collects.
        handler.matSet = go.GetComponent<MaterialSetter>();
        // The surface list is rebuilt before the part is told it is selected, so the lists match
        // the new part when OnSelectIn3D is sent.
        handler.UpdateMats(go, withChildren);
        if (changed || force)
            part.SendMessage("OnSelectIn3D", SendMessageOptions.DontRequireReceiver);

        // The part's own object is preferred. The object found from go is the fallback.
        POPObject pobj = part.myPObject != null ? part.myPObject : go.GetPOPObject();
        if (pobj != null)
            PlanObjectGUI.ShowSettingsFor(pobj);
    }

    // Deselects the clicked part and closes its settings.
    public static void CloseMaterialBaloon()
    {
        if (handler == null)
            return;
        if (handler.clickedGO != null)
            handler.clickedGO.SendMessage("OnDeselectIn3D", SendMessageOptions.DontRequireReceiver);
        // The lists become new empty lists, not null, so readers can still iterate them after
        // closing.
        handler.clickedGO = null;
        handler.matSet = null;
        handler.currentSurfs = null;
        handler.mats = new List<ChangeMatContainer>();
        handler.elementGroups = new List<GroupElementContainer>();
        PlanObjectGUI.CloseSettings();
    }

    // Closes the settings and lets go of the clicked part without deselect messages.
    public static void HideMaterialBaloon()
    {
        if (handler == null)
            return;
        // Unlike CloseMaterialBaloon, no OnDeselectIn3D is sent, and matSet, mats and
        // elementGroups are kept.
        handler.clickedGO = null;
        handler.currentSurfs = null;
        PlanObjectGUI.CloseSettings();
    }

    public void UpdateMats()
    {
        UpdateMats(clickedGO != null ? clickedGO.gameObject : null);
    }

    public void UpdateMats(GameObject go)
    {
        UpdateMats(go, false);
    }

    // Reads the surfaces of the object (that can be colored) into mats, one for each surface id.
    public void UpdateMats(GameObject go, bool withChildren)
    {
        // The lists are replaced, not cleared, so a list taken earlier keeps its old contents.
        mats = new List<ChangeMatContainer>();
        elementGroups = new List<GroupElementContainer>();
        if (go == null)
            return;
        if (clickedGO != null && clickedGO.myPObject != null && clickedGO.myPObject.gameObject == go)
            go = clickedGO.gameObject;   // the object of the surface clicked (a wall, a room): that surface's materials

        List<MaterialSetter> setters = new List<MaterialSetter>();
        if (withChildren)
            setters.AddRange(go.GetComponentsInChildren<MaterialSetter>());
        else
        {
            MaterialSetter ms = go.GetComponent<MaterialSetter>();
            if (ms != null)
                setters.Add(ms);
        }
        // This only fills a missing matSet and never overrides one taken from the clicked object.
        if (matSet == null && setters.Count > 0)
            matSet = setters[0];

        SurfacedObject so = go.GetPOPObject() as SurfacedObject;
        for (int s = 0; s < setters.Count; s++)
        {
            if (setters[s].confs == null)
                continue;
            for (int i = 0; i < setters[s].confs.Count; i++)
            {
                MeshMatConfig conf = setters[s].confs[i];
                // Surfaces are deduplicated by id. With two setters that both have id "a", only
                // the first setter's config is listed.
                if (conf == null || conf.mr == null || !conf.canBeColored || HasMat(conf.id))
                    continue;
                MatModContainer mmc = so != null ? so.GetMatWithId(conf.id) : null;
                // The unsupported flag can only be true when the object is a SurfacedObject that
                // holds a material with this id.
                mats.Add(new ChangeMatContainer(conf, IsOverrideScale(so, conf.id), mmc != null && mmc.IsMaterialTypeUnsupported));
            }
        }

        FurnitureBuilder fb = go.GetComponent<FurnitureBuilder>();
        if (fb != null && fb.groups != null)
        {
            foreach (var pair in fb.groups)
            {
                if (pair.Value == null)
                    continue;
                elementGroups.Add(new GroupElementContainer
                {
                    caption = pair.Key,
                    curr = pair.Value,
                    subGroups = pair.Value.elementsIds != null ? FabricatorManager.GetElementsByIds(pair.Value.elementsIds) : new List<Element>()
                });
            }
        }
    }

    bool HasMat(string id)
    {
        for (int i = 0; i < mats.Count; i++)
        {
            if (mats[i].mmConfig.id == id)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns false when the object has no surfaces or no lot. Otherwise it reads the mapping of
    /// the lot's set with the same id.
    /// </summary>
    static bool IsOverrideScale(SurfacedObject so, string id)
    {
        if (so == null || so.lot == null)
            return false;
        SetItem set = so.lot.GetSetById(id);
        return set != null && set.mapping != null && set.mapping.overrideScale;
    }

    public void ApplyMatToGO(Lot lot, ChangeMatContainer cmc)
    {
        ApplyMatToGO(clickedGO != null ? clickedGO.gameObject : null, lot, cmc);
    }

    // Sets the lot (or, without a lot, the container's changed material) on the container's surface of the object.
    public void ApplyMatToGO(GameObject go, Lot lot, ChangeMatContainer cmc)
    {
        if (go == null || cmc == null || cmc.mmConfig == null)
            return;
        // The object's own setter comes first; the setter remembered at selection is the fallback.
        MaterialSetter ms = go.GetComponent<MaterialSetter>();
        if (ms == null)
            ms = matSet;
        if (ms == null)
            return;

        currentSurfs = cmc;
        SetterInfo info = CreateInfo(cmc, lot);
        ms.SetupMatConfigFromLot(info);
        cmc.setupedLot = lot;
        // A null lot (an applied material change) leaves the last clicked lot as it was.
        if (lot != null)
            lastClickedLot = lot;

        if (updateAnalog)
            ApplyToAnalogs(go, cmc, lot);
    }

    /// <summary>
    /// An empty subId falls back to the surface id, so the setter always gets a non-empty subId
    /// when the id has one.
    /// </summary>
    static SetterInfo CreateInfo(ChangeMatContainer cmc, Lot lot)
    {
        return new SetterInfo
        {
            id = cmc.mmConfig.id,
            subId = string.IsNullOrEmpty(cmc.mmConfig.subId) ? cmc.mmConfig.id : cmc.mmConfig.subId,
            lot = lot,
            mod = cmc.mod
        };
    }

    // the same surface of the other objects of the object's lot
    void ApplyToAnalogs(GameObject go, ChangeMatContainer cmc, Lot lot)
    {
        POPObject pobj = go.GetPOPObject();
        if (pobj == null || pobj.lot == null)
            return;
        // This scans every MaterialSetter in the scene on each apply, so the cost grows with the
        // scene.
        MaterialSetter[] setters = FindObjectsOfType(typeof(MaterialSetter)) as MaterialSetter[];
        if (setters == null)
            return;
        for (int i = 0; i < setters.Length; i++)
        {
            if (setters[i] == null || setters[i].gameObject == go || !setters[i].HasConfigById(cmc.mmConfig.id))
                continue;
            POPObject other = setters[i].gameObject.GetPOPObject();
            // Objects are matched by lot id, not by the Lot reference, so separately loaded copies
            // of the same lot still count.
            if (other == null || other == pobj || other.lot == null || other.lot.id != pobj.lot.id)
                continue;
            // Each setter gets a SetterInfo of its own.
            setters[i].SetupMatConfigFromLot(CreateInfo(cmc, lot));
        }
    }

    // after a furniture is rebuilt: reads again the surfaces of the selected part
    void ResetColors()
    {
        if (clickedGO != null)
            UpdateMats(clickedGO.gameObject);
    }
}
