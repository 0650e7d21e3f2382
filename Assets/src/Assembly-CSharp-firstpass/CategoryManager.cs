/*
 * Scene singleton holding two category lists. Awake registers the instance in handler and clears
 * IsInit. The static Init later swaps in both lists and sets IsInit, so it needs Awake to have run
 * first. GetCatByName searches only cats.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CategoryManager : MonoBehaviour
{
    public static CategoryManager handler;
    public static bool IsInit { get; private set; }

    public List<LotsCategory> cats = new List<LotsCategory>();
    public List<LotsCategory> matCats = new List<LotsCategory>();
    
    private void Awake()
    {
        IsInit = false;
        handler = this;
    }

    public static void Init(List<LotsCategory> _cats, List<LotsCategory> _matCats)
    {
        handler.cats = _cats;
        handler.matCats = _matCats;
        IsInit = true;
    }

    public LotsCategory GetCatByName(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;

        if (cats == null) return null;
        for (int i = 0; i < cats.Count; i++)
        {
            // Exact, case-sensitive match on Caption; the first match wins.
            if (cats[i].Caption.Equals(name)) return cats[i];
        }

        return null;
    }
}

public class LotsCategory
{
    public CatalogType type;
    public string Caption = "";
    public string tags = "";

    [HideInInspector]
    public bool isFav = false;
}
