/*
 * Keeps a static map from surface id to SetterInfo, created lazily on the first update. A repeated
 * id replaces the stored info, and lookups report false before any update or for unknown ids.
 */
using System.Collections.Generic;
using UnityEngine;
public class PaintsManager : MonoBehaviour
{
    static Dictionary<string, SetterInfo> paintCollection = null;

    void Awake() { }
    static void CheckForReady()
    {
        if (paintCollection == null)
            paintCollection = new Dictionary<string, SetterInfo>();
    }

    public static void UpdateSurfacePaint(string id, SetterInfo info)
    {
        CheckForReady();
        if (!paintCollection.ContainsKey(id))
            paintCollection.Add(id, info);
        else
        {
            paintCollection.Remove(id);
            paintCollection.Add(id, info);
        }
    }
    public static bool TryGetPaintById(string id, ref SetterInfo outInfo)
    {
        // On a false result outInfo is left untouched, so callers keep whatever value they passed
        // in.
        if (paintCollection == null)
            return false;
        if (!paintCollection.ContainsKey(id))
            return false;
        outInfo = paintCollection[id];
        return true;
    }
}
