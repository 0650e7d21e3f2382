/*
 * Holds the state of a lot search: paging, checked brands, filters and type, sorting, loaded lots,
 * size bounds and scroll value. GetSres builds a SearchLotsResult that shares these same list
 * references.
 */
using System.Collections.Generic;
using UnityEngine;

public class SearchLotsParams
{
    public int offset;
    public int total;
    public List<string> checkedBrands;
    public List<string> checkedFilters;
    public List<string> filters;
    public List<string> brands;
    public string checkedType;
    public SortingType sortingType;
    public List<Lot> lots;

    public Vector3 minSize;
    public Vector3 maxSize;
    public Vector3 minSizeSetuped = Vector3.zero;
    public Vector3 maxSizeSetuped = Vector3.zero;
    public float scrollVal = 1f;

    private float timeForGoingBack;

    public SearchLotsResult GetSres()
    {
        return new SearchLotsResult() { lots = this.lots, brands = this.brands, filters = this.filters, total = this.total, minSize = this.minSize, maxSize = this.maxSize };
    }
    /// <summary>
    /// Setting true makes this read true for the next 3 seconds of real time, independent of time
    /// scale: set at 10.0 s, it stays true until 13.0 s. Setting false clears it at once.
    /// </summary>
    public bool GoingBack
    {
        get
        {
            return timeForGoingBack > Time.realtimeSinceStartup;
        }
        set
        {
            if (value)
            {
                timeForGoingBack = Time.realtimeSinceStartup + 3f;
            }
            else
            {
                timeForGoingBack = 0f;
            }
        }
    }
}
