/*
 * Turns a description string into child marker objects, each carrying a LightPointControl
 * registered with DoomPointsManager. SetValue passes the string to ParseValue, which creates one
 * point per '/'-separated entry and keeps it in the points list.
 */
using System.Collections.Generic;
using UnityEngine;

public class AddTargetPoints : MonoBehaviour {
    List<GameObject> points = new List<GameObject>();

    void SetValue(string _par) {
        ParseValue(_par);
    }

    private void ParseValue(string _v) {
        if (string.IsNullOrEmpty(_v)) {
            return;
        }

        string[] allPoints = _v.Split('/');
        if (allPoints.Length == 0) {
            Debug.Log("No points or can't parse the string.");
            return;
        }
        for (int i = 0; i < allPoints.Length; i++) {
            points.Add(CreatePoint(allPoints[i]));
        }
    }

    private GameObject CreatePoint (string _p) {
        GameObject point = new GameObject("DoomPoint");
        // Each entry is read as three '|' fields holding tags, position and rotation in that
        // order; from each field only the second ':'-separated piece is used.
        string[] stats = _p.Split('|');
        string tag = stats[0].Split(':')[1];
        Vector3 pos = FUtilities.GetV3FromString(stats[1].Split(':')[1]);
        Vector3 rotY = FUtilities.GetV3FromString(stats[2].Split(':')[1]);

        point.transform.parent = transform;
        // Dividing by this object's scale cancels it out, so a given x of 2 under scale x 4
        // becomes local 0.5 and still lands 2 units along x.
        point.transform.localPosition = new Vector3(pos.x/transform.localScale.x, pos.y / transform.localScale.y, pos.z / transform.localScale.z);

        point.transform.localEulerAngles = rotY;

        LightPointControl lpControl = point.AddComponent<LightPointControl>();

        //Add to manager
        DoomPointsManager.AddPoint(lpControl);
        // The tag text is split on commas before it is handed to SetTags.
        lpControl.SendMessage("SetTags", tag.Split(','), SendMessageOptions.DontRequireReceiver);

        return point;
    }
}
