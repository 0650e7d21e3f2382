/*
 * Keeps one material editing module for each material of the shown object. Existing modules whose
 * material config id matches are reused, and modules are added or removed as the material set
 * changes. The material list comes from MaterialSetterGUI.handler, refreshed from the object's
 * instance or, if there is none, from clickedGO. After each update, the bottom border is dropped
 * from the module that sits last in the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Список модулей для редактирования материалов
/// </summary>
public class UITObjMatListModule : UITObjCommonModule
{
    List<UITMaterialModule> matModules;
    /// <summary>
    /// Copied to each material module created afterwards.
    /// </summary>
    public bool DisableLightModule { get; set; }

    bool isModelEditor = false;
    public override void Init(VisualElement _parent)
    {
        if (inited) return;
        main = UXMLElements.DefaultElements.materialsListModule.Instantiate().Q<VisualElement>("RootPanel");
        base.Init(_parent);
        matModules = new List<UITMaterialModule>();
    }

    public void Init(VisualElement _parent, bool _isModelEditor)
    {
        isModelEditor = _isModelEditor;
        Init(_parent);
    }

    public override void Show(POPObject pObject, bool in3D)
    {
        // Hidden outside 3D unless in model editor mode. Also hidden for light sources and when
        // several groups are selected.
        if ((!isModelEditor && !URGui.in3D) || pObject is LightSourceControl || MultiselectManager.hasMultiSelectedGroups)
        {
            Hide();
            return;
        }

        // clear old buttons
        if (pObject != clickedGO)
        {
            ClearModules();
        }

        base.Show(pObject, in3D);
        UpdateValues();
    }

    public override void UpdateValues()
    {
       UpdateMaterialList();
    }

    public override void Hide()
    {
        base.Hide();
        ClearModules();
    }

    /// <summary>
    /// Скрывает и очищает модули материалов
    /// </summary>
    void ClearModules()
    {
        for (int i = 0; i < matModules.Count; i++)
        {
            matModules[i].Hide();
        }

        matModules.Clear();
    }

    /// <summary>
    /// Обновляет список материалов
    /// </summary>
    void UpdateMaterialList()
    {
        var localList = new List<ChangeMatContainer>();
        // With no handler the list stays empty, so every current module is removed below.
        if (MaterialSetterGUI.handler != null)
        {
            GameObject go = myObj.instanceGO == null ? clickedGO : myObj.instanceGO;
            MaterialSetterGUI.handler.matSet = go.GetComponentInChildren<MaterialSetter>();
            MaterialSetterGUI.handler.UpdateMats(go);
            localList = MaterialSetterGUI.handler.mats;
        }

        // toRemove starts as all modules, and each matched module leaves it. For example, with
        // modules for ids A and B and materials B and C: B is updated, C gets a new module, and A
        // is hidden and removed.
        List<UITMaterialModule> toRemove = new List<UITMaterialModule>();
        toRemove.AddRange(matModules);

        foreach (var mb in localList)
        {
            bool foudCMC = false;
            for(int i = 0; i < toRemove.Count; i++)
            {
                UITMaterialModule mm = toRemove[i];
                if(mm != null
                    && mm.myMat != null
                    && mm.myMat.CMC != null
                    && mm.myMat.CMC.mmConfig != null
                    && mm.myMat.CMC.mmConfig.id.Equals(mb.mmConfig.id))
                {
                    mm.UpdateValues();
                    toRemove.RemoveAt(i);
                    foudCMC = true;
                    break;
                }
            }

            if (!foudCMC)
            {
                UITMaterialModule newModule = new UITMaterialModule();
                newModule.DisableLightModule = DisableLightModule;
                newModule.Init(main, isModelEditor);
                newModule.Show(mb, myObj);
                matModules.Add(newModule);
            }
        }

        for(int i = 0; i < toRemove.Count; i++)
        {
            matModules.Remove(toRemove[i]);
            toRemove[i].Hide();
        }

        CheckLastModule();
    }

    void CheckLastModule()
    {
        if (matModules == null || matModules.Count == 0) return;

        // Finds the module whose element has the highest index among main's children. That module
        // loses its bottom border, and all others get a width of 1.
        UITMaterialModule lastModule = matModules[0];

        for (int i = 0; i < matModules.Count; i++)
        {
            matModules[i].main.style.borderBottomWidth = 1f;
            if (main.IndexOf(lastModule.main) < main.IndexOf(matModules[i].main))
            {
                lastModule = matModules[i];
            }
        }

        lastModule.main.style.borderBottomWidth = 0f;
    }
}
