using System.Collections.Generic;

// A group of catalogue filters (a Filters.group with its items), as the filter lists show it.
public class FilterGroup
{
    public int id;
    public string name;
    public bool hidden;
    public List<Filters.item> filters = new List<Filters.item>();

    /// <summary>
    /// A filter counts only when it is both checked and enabled, so a checked but disabled filter
    /// leaves this false.
    /// </summary>
    public bool HasCheckedFilter
    {
        get
        {
            for (int i = 0; i < filters.Count; i++)
            {
                if (filters[i].check && filters[i].enabled)
                    return true;
            }
            return false;
        }
    }

    // The filters whose name contains the caption (all of them for an empty caption).
    public List<Filters.item> GetFiltersByCaption(string caption)
    {
        var res = new List<Filters.item>();
        // Matching ignores case. A filter with a null name never matches a non-empty caption.
        string low = string.IsNullOrEmpty(caption) ? string.Empty : caption.ToLower();
        for (int i = 0; i < filters.Count; i++)
        {
            if (low.Length == 0 || (filters[i].name != null && filters[i].name.ToLower().Contains(low)))
                res.Add(filters[i]);
        }
        return res;
    }
}
