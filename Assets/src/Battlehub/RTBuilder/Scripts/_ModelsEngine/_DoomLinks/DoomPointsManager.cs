/*
 * Keeps a list of light points, each added at most once, and relays lot drags to them by
 * SendMessage. A drag with non-empty lot tags asks each point to highlight by those tags, stopping
 * tells each to stop, and points without a handler are ignored.
 */
using System.Collections.Generic;
using UnityEngine;

public static class DoomPointsManager {
    static List<LightPointControl> pts = new List<LightPointControl>();

    public static void AddPoint(LightPointControl _p) {
        if(!pts.Contains(_p)) pts.Add(_p);
    }

    public static void RemovePoint(LightPointControl _p) {
        pts.Remove(_p);
    }

    public static void OnStartDragLot(Lot _lot) {
        if (_lot == null) return;
        for (int i = 0; i < pts.Count; i++) {
            if (!string.IsNullOrEmpty(_lot.tags)) pts[i].SendMessage("HighLightPoints", _lot.tags, SendMessageOptions.DontRequireReceiver);
        }
    }

    public static void StopDragLot() {
        for (int i = 0; i < pts.Count; i++) {
            pts[i].SendMessage("StopLightThis", SendMessageOptions.DontRequireReceiver);
        }
    }
}
