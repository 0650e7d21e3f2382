using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The catalogue's filters: the groups that the catalogue answers with ("filters": [{id, name, hidden,
// items: [{id, alias, name, relatedFilterId}]}]), and the groups to show for a set of lots.
public static class FiltersManager
{
    /// <summary>
    /// Id of the brand group that CreateFabricatorFilters builds from the lots, not from the
    /// catalogue answer.
    /// </summary>
    public const int FabricatorGroupId = -10;
    /// <summary>
    /// Brand id given to lots without a fabricator. It is never looked up and always shows as
    /// "other".
    /// </summary>
    public const string NoFabricatorId = "0";

    static List<FilterGroup> groups = new List<FilterGroup>();
    static Dictionary<string, Filters.item> itemsById = new Dictionary<string, Filters.item>();

    public static bool Initialized { get; private set; }
    public static event Action OnInitDone;

    public static int ReplacementGroupId { get; private set; }
    public static int SuperTypeGroupId { get; private set; }

    public static FilterGroup SuperTypeGroup => GetFilterGroupById(SuperTypeGroupId);

    // id and name of every filter of the shown groups, for the live search
    public static KeyValuePair<string, string>[] FiltersForLiveSearch
    {
        get
        {
            var res = new List<KeyValuePair<string, string>>();
            foreach (var g in groups)
            {
                if (g.hidden) continue;
                foreach (var f in g.filters)
                    res.Add(new KeyValuePair<string, string>(f.id, f.name));
            }
            return res.ToArray();
        }
    }

    /// <summary>
    /// New collections are made rather than the old ones cleared, so groups already handed out keep
    /// their items.
    /// </summary>
    public static void ClearGroups()
    {
        groups = new List<FilterGroup>();
        itemsById = new Dictionary<string, Filters.item>();
        Initialized = false;
    }

    /// <summary>
    /// Coroutine. A group whose id is already loaded replaces the earlier one. itemsById keeps
    /// items from earlier calls and only overwrites repeated ids. With null filters it finishes
    /// without yielding, and OnInitDone still fires.
    /// </summary>
    public static IEnumerator Init(ArrayList filters, int replacementGroupId, int superTypeGroupId)
    {
        ReplacementGroupId = replacementGroupId;
        SuperTypeGroupId = superTypeGroupId;
        if (filters != null)
        {
            foreach (var o in filters)
            {
                Hashtable hGroup = o as Hashtable;
                if (hGroup == null) continue;
                FilterGroup g = new FilterGroup
                {
                    id = hGroup.TryGetInt("id", 0),
                    name = hGroup.TryGetString("name", string.Empty),
                    hidden = hGroup.TryGetBool("hidden", false)
                };
                ArrayList items = hGroup.TryGetArray("items");
                if (items != null)
                {
                    foreach (var oi in items)
                    {
                        Hashtable hItem = oi as Hashtable;
                        if (hItem == null) continue;
                        var item = new Filters.item
                        {
                            id = CUtility.TryGetValue(hItem, "id", "0").ToString(),
                            alias = hItem.TryGetString("alias", string.Empty),
                            name = hItem.TryGetString("name", string.Empty),
                            groupsId = g.id,
                            relatedFilterId = CUtility.TryGetValue(hItem, "relatedFilterId", string.Empty)?.ToString(),
                            enabled = true
                        };
                        g.filters.Add(item);
                        itemsById[item.id] = item;
                    }
                }
                groups.RemoveAll(x => x.id == g.id);
                groups.Add(g);
            }
            // One frame passes after parsing before Initialized is set and OnInitDone fires.
            yield return null;
        }
        Initialized = true;
        OnInitDone?.Invoke();
    }

    public static FilterGroup GetFilterGroupById(int id)
    {
        for (int i = 0; i < groups.Count; i++)
        {
            if (groups[i].id == id)
                return groups[i];
        }
        return null;
    }

    // group of the filter, -1 for an unknown filter
    public static int GetGroupId(string filterId)
    {
        // Checked first because a null key would make TryGetValue throw.
        if (filterId != null && itemsById.TryGetValue(filterId, out Filters.item item))
            return item.groupsId;
        return -1;
    }

    // the filters that the given ones bring along (relatedFilterId) and that are not among them yet
    public static List<string> GetRelatedFiltersFor(List<string> filters)
    {
        // Null comes back both for a null list and when nothing is to be added.
        if (filters == null) return null;
        List<string> res = null;
        for (int i = 0; i < filters.Count; i++)
        {
            // Elements must not be null, since each is used as a dictionary key. Only one level is
            // followed: the related filter's own relatedFilterId is not added.
            if (!itemsById.TryGetValue(filters[i], out Filters.item item) || string.IsNullOrEmpty(item.relatedFilterId))
                continue;
            // Each related id is added once, and never when it is already in the input.
            if (filters.Contains(item.relatedFilterId) || (res != null && res.Contains(item.relatedFilterId)))
                continue;
            if (res == null) res = new List<string>();
            res.Add(item.relatedFilterId);
        }
        return res;
    }

    // Fresh groups (their own items, unchecked but the checked ids) holding only the given filters; null when none.
    public static List<FilterGroup> GetAllFiltersForLots(List<string> lotsFilters, List<string> checkedFilters = null)
    {
        if (lotsFilters == null || lotsFilters.Count == 0) return null;
        var res = new List<FilterGroup>();
        foreach (var g in groups)
        {
            FilterGroup copy = null;
            foreach (var f in g.filters)
            {
                // Groups keep the catalogue order, and filters the order of their group, not that
                // of lotsFilters.
                if (!lotsFilters.Contains(f.id)) continue;
                if (copy == null)
                    copy = new FilterGroup { id = g.id, name = g.name, hidden = g.hidden };
                // Copies let these lists be checked without touching the shared items in
                // itemsById.
                copy.filters.Add(CopyItem(f, checkedFilters != null && checkedFilters.Contains(f.id)));
            }
            if (copy != null) res.Add(copy);
        }
        return res.Count > 0 ? res : null;
    }

    public static List<FilterGroup> GetFiltersForLots(List<Lot> lots)
    {
        return GetAllFiltersForLots(CollectFilters(lots));
    }

    // the groups of the lot's filters (an empty list when it has none)
    public static List<FilterGroup> GetLotFilters(Lot lot)
    {
        if (lot == null) return new List<FilterGroup>();
        return GetAllFiltersForLots(lot.filters) ?? new List<FilterGroup>();
    }

    // the lot's filter of the group, or null
    public static Filters.item GetLotFilters(Lot lot, int groupId)
    {
        if (lot == null || lot.filters == null) return null;
        FilterGroup g = GetFilterGroupById(groupId);
        if (g == null) return null;
        // When the lot has several filters of the group, the first in group order wins.
        for (int i = 0; i < g.filters.Count; i++)
        {
            if (lot.filters.Contains(g.filters[i].id))
                return g.filters[i];
        }
        return null;
    }

    // all filters of the lots, with the range of their sizes and their brands
    public static List<string> GetLotsFiltersIds(List<Lot> lots, out Vector3 min, out Vector3 max, out List<string> brands)
    {
        min = Vector3.zero;
        max = Vector3.zero;
        brands = new List<string>();
        var res = new List<string>();
        if (lots == null) return res;
        // min and max start from the first non-null lot, so they stay zero when there is none.
        // Lots without filters still count for size and brand. Example: sizes (1,2,3) and (2,1,4)
        // give min (1,1,3) and max (2,2,4).
        bool first = true;
        foreach (var lot in lots)
        {
            if (lot == null) continue;
            if (lot.filters != null)
            {
                foreach (var f in lot.filters)
                    if (!res.Contains(f)) res.Add(f);
            }
            string brand = lot.fabricator != null ? lot.fabricator.id : NoFabricatorId;
            if (!brands.Contains(brand)) brands.Add(brand);
            if (first)
            {
                min = lot.size;
                max = lot.size;
                first = false;
            }
            else
            {
                min = Vector3.Min(min, lot.size);
                max = Vector3.Max(max, lot.size);
            }
        }
        return res;
    }

    // The brands of the lots as a filter group (lots without a brand under id "0"); null when there is no choice.
    public static FilterGroup CreateFabricatorFilters(List<Lot> lots)
    {
        if (lots == null) return null;
        var ids = new List<string>();
        foreach (var lot in lots)
        {
            if (lot == null) continue;
            string id = lot.fabricator != null ? lot.fabricator.id : NoFabricatorId;
            if (!ids.Contains(id)) ids.Add(id);
        }
        return CreateFabricatorFilters(ids);
    }

    public static FilterGroup CreateFabricatorFilters(List<string> brandIds)
    {
        // One brand or none offers no choice, hence null.
        if (brandIds == null || brandIds.Count < 2) return null;
        var g = new FilterGroup { id = FabricatorGroupId, name = LanguageManager.GetTranslateWord("brands") };
        foreach (var id in brandIds)
        {
            // When no fabricator comes back for an id, the item also gets the "other" name.
            Fabricator fab = id == NoFabricatorId ? null : FabricatorManager.GetFabricator(id);
            g.filters.Add(new Filters.item
            {
                id = id,
                groupsId = FabricatorGroupId,
                name = fab != null ? fab.name : LanguageManager.GetTranslateWord("other"),
                enabled = true
            });
        }
        return g;
    }

    // the object types (the super type group) as a filter group of its own; null when the catalogue has none
    public static FilterGroup CreateTypeFilter()
    {
        FilterGroup types = SuperTypeGroup;
        if (types == null || types.filters.Count == 0) return null;
        // Always shown, even when the catalogue marks the super type group hidden. The items are
        // copies, all unchecked.
        var g = new FilterGroup { id = types.id, name = types.name, hidden = false };
        foreach (var f in types.filters)
            g.filters.Add(CopyItem(f, false));
        return g;
    }

    static List<string> CollectFilters(List<Lot> lots)
    {
        var res = new List<string>();
        if (lots == null) return res;
        foreach (var lot in lots)
        {
            if (lot == null || lot.filters == null) continue;
            foreach (var f in lot.filters)
                if (!res.Contains(f)) res.Add(f);
        }
        return res;
    }

    /// <summary>
    /// The copy is always enabled, whatever the source says. check comes from the caller.
    /// </summary>
    static Filters.item CopyItem(Filters.item f, bool check)
    {
        return new Filters.item
        {
            id = f.id,
            alias = f.alias,
            groupsId = f.groupsId,
            name = f.name,
            relatedFilterId = f.relatedFilterId,
            check = check,
            enabled = true
        };
    }
}
