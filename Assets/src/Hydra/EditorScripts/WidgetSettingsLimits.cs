/*
 * Holds seven size limits for the top, 3D and 360 views and for tour size, each 2000 unless a
 * Hashtable supplies another value, and writes them back under the same keys it reads.
 */
using System.Collections;

public class WidgetSettingsLimits 
{
    public float maxTopWidth = 2000;

    public float maxTopHeight = 2000;

    public float max3DWidth = 2000;

    public float max3DHeight = 2000;

    public float max360Width = 2000;

    public float max360Height = 2000;

    public float maxTourSize = 2000;

    public WidgetSettingsLimits() { }

    public WidgetSettingsLimits(Hashtable hLimits)
    {
        // A null table keeps every initializer value.
        if (hLimits == null)
            return;
        // The current field value is passed as the fallback, so a missing key keeps the default;
        // for example, a table holding only maxTourSize 500 gives 500 there and 2000 for the other
        // six limits.
        max360Height = CUtility.TryGetFloat(hLimits, "max360Height", max360Height);
        max360Width = CUtility.TryGetFloat(hLimits, "max360Width", max360Width);
        max3DHeight = CUtility.TryGetFloat(hLimits, "max3DHeight", max3DHeight);
        max3DWidth = CUtility.TryGetFloat(hLimits, "max3DWidth", max3DWidth);
        maxTopHeight = CUtility.TryGetFloat(hLimits, "maxTopHeight", maxTopHeight);
        maxTopWidth = CUtility.TryGetFloat(hLimits, "maxTopWidth", maxTopWidth);
        maxTourSize = CUtility.TryGetFloat(hLimits, "maxTourSize", maxTourSize);
    }

    /// <summary>
    /// Keys match those the Hashtable constructor reads, so passing the result back to it yields
    /// equal limits.
    /// </summary>
    public Hashtable GetHWidgetLimits()
    {
        return new Hashtable() { 
            { "max360Height", max360Height },
            { "max360Width", max360Width },
            { "max3DHeight", max3DHeight },
            { "max3DWidth", max3DWidth },
            { "maxTopHeight", maxTopHeight },
            { "maxTopWidth", maxTopWidth },
            { "maxTourSize", maxTourSize } };
    }
}
