/*
 * Holds a preset asset that maps short alias strings to OPObject shapes used to draw objects in
 * plan view. GetItemsAliases lists the aliases and GetOPObjectByAlias returns the stored shape for
 * one. That shape belongs to the asset, so callers clone it before changing it. SeparateItem
 * supplies an extra shape for neighbouring segments whose aliases fall in opposite groups, and
 * CommonItem supplies start and end shapes. One shared default preset is loaded lazily from a
 * Resources folder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
[CreateAssetMenu(fileName = "PlanPresetObject", menuName = "ScriptableObjects/PlanPresetObject", order = 19)]
public class PlanViewPresetObject : ScriptableObject
{
    /// <summary>
    /// Cache behind DefaultPreset; it is filled on first access and reused while it stays non-null.
    /// </summary>
    private static PlanViewPresetObject defaultPreset;
    
    [SerializeField] private PlpanViewPresetItem[] items;
    [SerializeField] private SeparateItem itemSeparate;
    [SerializeField] private CommonItem commonObject;

    [SerializeField] private OldPlanObjectTypeItem[] oldObjectTypeItemLinks;

    public SeparateItem ItemSeparate { get { return itemSeparate; } }
    public CommonItem CommonObject { get { return commonObject; } }
    public static PlanViewPresetObject DefaultPreset
    {
        get
        {
            // Unity's overloaded null check also catches a destroyed asset, so the next access
            // reloads it.
            if (defaultPreset == null)
            {
                defaultPreset = Resources.Load<PlanViewPresetObject>("DefaultPreset");
            }
            if (defaultPreset == null)
            {
                throw new ArgumentNullException("DefaultPreset", "A DefaultPreset object must be created in the project or defaultPreset must be set before use.");
            }
            return defaultPreset;
        }
    }
    
    public string[] GetItemsAliases()
    {
        if(items == null)
        {
            return new string[0];
        }

        string[] ret = new string[items.Length];
        for (int i = 0; i < items.Length; i++)
        {
            ret[i] = items[i].alias;
        }

        return ret;
    }

    public OPObject GetOPObjectByAlias(string alias)
    {
        if (items == null)
        {
            return null;
        }

        foreach (var item in items)
        {
            // Exact, case-sensitive comparison; when aliases repeat, the first matching item wins.
            if (item.alias.Equals(alias))
                return item.opObject;
        }

        return null;
    }

    public string GetOldObjectTypeFormula(PlanObjectType poType)
    {
        if(oldObjectTypeItemLinks == null)
        {
            // Returns an empty string when no links exist at all, but "none" when links exist and
            // none matches poType.
            return "";
        }

        foreach (OldPlanObjectTypeItem opoti in oldObjectTypeItemLinks)
        {
            if(opoti.planObjectType == poType)
            {
                return opoti.formula;
            }
        }

        return "none";
    }

    [Serializable]
    public class SeparateItem
    {
        public List<string> alias1;
        public List<string> alias2;
        public OPObject opObject;

        public bool IsInDiferentAliasGroups(string al1, string al2)
        {
            // True when the two aliases sit in opposite lists, in either order. For example, with
            // alias1 = [wall] and alias2 = [door], both ("door","wall") and ("wall","door") give
            // true, while two aliases taken from alias1 give false.
            return alias1.Contains(al1) && alias2.Contains(al2) ||
                alias1.Contains(al2) && alias2.Contains(al1);
        }
    }

    [Serializable]
    public class CommonItem
    {
        /// <summary>
        /// Aliases that suppress the start shape when they are the first segment, or the end shape
        /// when they are the last.
        /// </summary>
        public List<string> excludeAlias;
        public OPObject startObject;
        public OPObject endObject;
    }

    [Serializable]
    public class PlpanViewPresetItem
    {
        public string alias;
        public OPObject opObject;
    }

    [Serializable]
    public class OldPlanObjectTypeItem
    {
        public PlanObjectType planObjectType;
        public string formula;

    }
}
