/*
 * Keeps the list of material type aliases the editor must not use and pushes it into the current
 * project. The list comes from tariff changes (standalone client only) or from a flat's stored
 * option. Each project change and each new list reapplies it: every surfaced object on every floor
 * refreshes its unsupported materials, and the list is written back to the flat's option unless
 * this is a render build. Material containers query the list through a validator delegate, which
 * the constructor sets and Dispose clears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


//Класс хранит список запрещенных типов for editor
//Добавляем слушателя на изменение выбранного проекта
public class SupportedMaterialTypesManager :IDisposable { 

    private Project currProject;
    private List<string> unsupportedAlises;

    public SupportedMaterialTypesManager()
    {
        unsupportedAlises = new List<string>();
        if (UGlobalParameters.TypeOfRun == TypeWork.StandaloneClient)
            StoreManager.OnTariffChange += OnTariffChange;

        ProjectsManager.SubscribeOnCurrentProjectChange(OnProjectChange, true);

        MatModContainer.UnsupportedValidator = ValidateUnsuportedMaterial;
    }

    public void InitUnsupportedFromFlatAndApply(Flat flat)
    {
        // An empty option splits into a single empty string, so the list here always has at least
        // one entry.
        unsupportedAlises = new List<string>(flat.GetOption("unsupportedTypeMaterials", "").Split(','));

        currProject = flat.MyProject;
        Apply();
    }


    private void OnTariffChange(Hashtable data)
    {
        Hashtable tariff = data != null ? CUtility.TryGetHash(data, "tariff") : null;
        Hashtable options = tariff != null ? CUtility.TryGetHash(tariff, "options") : null;
        // A missing level anywhere in the tariff data yields an empty list, and Apply still
        // refreshes every object.
        string[] aliases = options != null ? CUtility.TryGetString(options, "editor.unsupportedTypeMaterials", "").Split(',') : null;
        unsupportedAlises = new List<string>(aliases ?? new string[0]);
        Apply();
    }

    private void OnProjectChange(Project proj)
    {
        currProject = proj;
        Apply();
    }

    private void Apply()
    {
        if (currProject == null || currProject.Flat == null) return;

        var surfacedObjects = new List<POPObject>();
        foreach (var floor in currProject.Flat.floors)
        {
            var floorObjects = floor.GetPOPObjects();
            if (floorObjects != null) surfacedObjects.AddRange(floorObjects);
        }
        foreach (var obj in surfacedObjects)
            if (obj as SurfacedObject != null)
                (obj as SurfacedObject).UpdateUnsupportedTypeMaterials();


        if (UGlobalParameters.TypeOfRun != TypeWork.BuildForRender)
            currProject.Flat.SetOption("unsupportedTypeMaterials", string.Join(',', unsupportedAlises));
    }

    private bool ValidateUnsuportedMaterial(string props)
    {
        // True when the alias derived from the material props string is in the list; the match is
        // exact and case-sensitive.
        return unsupportedAlises.Contains(MaterialsManager.GetMaterialTypeAlias(props));
    }

    public void Dispose()
    {
        unsupportedAlises.Clear();
        StoreManager.OnTariffChange -= OnTariffChange;
        ProjectsManager.UnSubscribeOnCurrentProjectChange(OnProjectChange);
        MatModContainer.UnsupportedValidator = null;
        MaterialSettingsObject.UnsupportedValidator = null;
    }
}
