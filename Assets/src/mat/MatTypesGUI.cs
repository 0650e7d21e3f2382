/*
 * Builds a grid of material-type buttons from MaterialTypesManager.defaultLotsTypes, maps each
 * button to its lot id, and applies the type that is clicked. SetStartData sets up the full mode,
 * which writes the type's props into matContGUI's current container and reapplies its material.
 * SetUserTextureData sets up a simple mode that only hands the id to a callback. Picking a type
 * deactivates the parent object, which disables this component, so OnDisable destroys the buttons
 * and resets the mode and callbacks. One of the two setup calls must therefore run before each
 * use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MatTypesGUI : MonoBehaviour
{
    public GameObject previewPrefab;
    public Texture defAddType;

    private MaterialSetterGUI msg;
    private MatContGUI matContGUI;
    /// <summary>
    /// Maps each button GameObject to the id of the lot it stands for; rebuilt on every setup call.
    /// </summary>
    private Dictionary<GameObject, string> typeObjs;
    private bool isSimple;
    private bool showSelfIllum = true;
    private Action<string> onChooseType;
    private Action onClose;
    private Action typeSetupCallback;

    public GameObject GetObjectMatType(string alias)
    {
        // Returns the first button whose stored id equals alias, or null before any buttons exist.
        if (typeObjs == null) return null;
        foreach (var pair in typeObjs)
        {
            if (pair.Value.Equals(alias)) return pair.Key;
        }
        return null;
    }

    public void SetStartData(MatContGUI _mcg, MaterialSetterGUI _msg, Action callback)
    {
        typeSetupCallback = callback;
        matContGUI = _mcg;
        msg = _msg;
        CreateImages();
    }

    public void SetUserTextureData(Action<string> _onChooseType, Action _onClose = null, bool _showSelfIllum = true)
    {
        onChooseType = _onChooseType;
        onClose = _onClose;
        isSimple = true;
        showSelfIllum = _showSelfIllum;
        CreateImages();
    }

    private void CreateImages()
    {
        ClearButtons();
        typeObjs = new Dictionary<GameObject, string>();
        if (MaterialTypesManager.defaultLotsTypes != null)
        {
            foreach (Lot l in MaterialTypesManager.defaultLotsTypes)
            {
                // Lots tagged HideFromMenu appear only in administrator mode, and the selfluminous
                // type is left out when the caller turns it off.
                if (!HiddenControlPanel.AdministaratorModeEnabled && l.props.Contains("HideFromMenu")) continue;
                if (!showSelfIllum && l.MaterialTypeAlias.Equals("selfluminous")) continue;

                GameObject g = Instantiate(previewPrefab, transform);
                g.SetActive(true);
                g.BroadcastMessage("SetText_GES", l.caption, SendMessageOptions.DontRequireReceiver);
                // The preview loads asynchronously; g is checked because ClearButtons may destroy
                // the button before the load ends.
                CommonHelper.RunCoroutine(l.LoadPreviewImage(44), () =>
                {
                    if (l != null && l.GetPreviewImage(44) != null && g != null)
                        g.BroadcastMessage("SetTexture", l.GetPreviewImage(44) as Texture2D, SendMessageOptions.DontRequireReceiver);
                });
                typeObjs.Add(g, l.id);
            }
        }
    }

    public void SetMatType(string _props)
    {
        // Needs SetStartData to have run first, since msg and matContGUI are set only there.
        msg.currentSurfs = matContGUI.cmc;
        ChangeMatContainer cmc = matContGUI.cmc;
        cmc.mod.props = _props;
        matContGUI.materialsUIModule.UpdateLotsSetsMaterialType(matContGUI.cmc.mmConfig.id);
        Lot l = cmc.setupedLot;
        msg.ApplyMatToGO(l, cmc);
        typeSetupCallback?.Invoke();
        transform.parent.gameObject.SetActive(false);
    }

    public void SetMatType(Image _im)
    {
        // The clicked Image is a child of the button, so its parent is the dictionary key.
        GameObject go = _im.transform.parent.gameObject;
        if (!typeObjs.ContainsKey(go)) return;
        string alias = typeObjs[go];
        // When ShapesUI is active, the change sits between InitURState and CheckAddUR on both the
        // simple and the full path.
        if (ShapesUI.isActive) ShapesUI.InitURState();
        if (isSimple)
        {
            onChooseType?.Invoke(alias);
            if (ShapesUI.isActive) ShapesUI.CheckAddUR();
            transform.parent.gameObject.SetActive(false);
            return;
        }

        ChangeMatContainer cmc = matContGUI.cmc;
        cmc.mod.props = MaterialsManager.GetMaterialTypeLot(alias).props;
        // Glass types get white at 0.15 alpha; mattet keeps the current colour but with 0.6 alpha.
        if (alias.Equals("glass") || alias.Equals("steklo"))
        {
            cmc.mod.AddColor(new Color(1f, 1f, 1f, 0.15f));
        }
        else if (alias.Equals("mattet"))
        {
            cmc.mod.AddColor(new Color(cmc.mCol.r, cmc.mCol.g, cmc.mCol.b, 0.6f));
        }
        Lot l = cmc.setupedLot;
        matContGUI.ApplyMatToMyGo(l, cmc);
        typeSetupCallback?.Invoke();
        matContGUI.matTypeImage.sprite = _im.sprite;
        transform.parent.gameObject.SetActive(false);
        // The lot sets and reflection are refreshed only when a materials module is attached,
        // after the window has already been closed.
        if (matContGUI.materialsUIModule != null)
        {
            matContGUI.materialsUIModule.UpdateLotsSetsMaterialType(matContGUI.cmc.mmConfig.id);
            matContGUI.materialsUIModule.UpdateGOReflect();
        }
        if (ShapesUI.isActive) ShapesUI.CheckAddUR();
    }

    private void ClearButtons()
    {
        if (typeObjs == null) return;
        // Destroys every button built by CreateImages, so any preview load still running finds its
        // target gone.
        foreach (var go in typeObjs.Keys) Destroy(go);
        typeObjs.Clear();
    }

    private void OnDisable()
    {
        ClearButtons();
        // Gives input back to the material panel and calls onClose before the callbacks are
        // cleared, so each setup call's onClose fires at most once.
        if (matContGUI != null) matContGUI.matGUICanvasGroup.interactable = true;
        onClose?.Invoke();
        onChooseType = null;
        onClose = null;
        isSimple = false;
        showSelfIllum = true;
        typeSetupCallback = null;
    }
}
