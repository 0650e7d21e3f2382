/*
 * Defines a search request (ids of lots, filters and category filters, plus text and type) and a
 * search result with lots, child lots, brands, filters, total and size bounds, along with lookup
 * by id and cloning.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SearchLotsRequest
{
    public List<string> lotsIds;
    public List<string> filtersIds;
    public List<string> categoryFiltersIds;
    public string type;
    public string searchText;

    public SearchLotsRequest()
    {
    }

    public SearchLotsRequest(List<string> lIds, List<string> fIds, List<string> cIds, string text, string _type)
    {
        this.lotsIds = lIds;
        this.filtersIds = fIds;
        this.categoryFiltersIds = cIds;
        this.searchText = text;
        this.type = _type;
    }
}

public class SearchLotsResult
{
    public List<Lot> lots;
    public List<Lot> childrenLots;
    public List<string> brands;
    public List<string> filters;
    public int total;
    public Vector3 minSize;
    public Vector3 maxSize;

    public SearchLotsResult()
    {
        this.lots = new List<Lot>();
        this.childrenLots = new List<Lot>();
        this.brands = new List<string>();
        this.filters = new List<string>();
    }

    /// <summary>
    /// total is taken from the list's count; childrenLots is left null by this constructor.
    /// </summary>
    public SearchLotsResult(List<Lot> _lots)
    {
        this.lots = _lots;
        this.total = _lots.Count;
        this.brands = new List<string>();
        this.filters = new List<string>();
    }

    /// <summary>
    /// A linear scan returns the first lot with a matching id, and null when none matches or the
    /// list is null.
    /// </summary>
    public Lot GetLotById(string id)
    {
        if (this.lots == null)
        {
            return null;
        }
        for (int i = 0; i < lots.Count; i++)
        {
            if (lots[i].id.Equals(id))
            {
                return lots[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The clone gets new lists that hold the same Lot objects and strings. Only childrenLots is
    /// null-checked, since the list constructor leaves it null.
    /// </summary>
    public SearchLotsResult Clone()
    {
        SearchLotsResult sr = new SearchLotsResult();
        sr.brands.AddRange(this.brands);
        if (this.childrenLots != null) sr.childrenLots.AddRange(this.childrenLots);
        sr.filters.AddRange(this.filters);
        sr.lots.AddRange(this.lots);
        sr.maxSize = this.maxSize;
        sr.minSize = this.minSize;
        sr.total = this.total;
        return sr;
    }
}
