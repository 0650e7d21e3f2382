/*
 * A tagged marker that shows a small cyan sphere on the "2DDoom" layer at its own position when a
 * matching tag arrives. Tags come in through SetTags, and the marker removes itself from
 * DoomPointsManager when destroyed.
 */
using UnityEngine;

/// <summary>
/// Точка с тегами, указывающая куда ставить мебель
/// </summary>
public class LightPointControl : MonoBehaviour {
    public string[] tags;

    GameObject doom;

    void SetTags(string[] _tags) {
        tags = _tags;
    }

    private void HighLightPoints(string _tag) {
        if (string.IsNullOrEmpty(_tag)) {
            return;
        }
        if (tags == null) {
            return;
        }
        for (int i = 0; i < tags.Length; i++) {
            // A match is a substring test on the incoming text, so a stored "bed" also matches
            // "bedroom".
            if (_tag.Contains(tags[i])) {
                LightThisPoint();
                return;
            }
        }
    }
    private void LightThisPoint () {
        // Any earlier sphere is destroyed first, so a point shows at most one.
        if (doom != null) {
            Destroy(doom);
        }
        doom = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        doom.transform.position = transform.position;
        doom.transform.rotation = transform.rotation;
        doom.transform.localScale = Vector3.one * 0.1f;
        doom.layer = LayerMask.NameToLayer("2DDoom");
        doom.GetComponent<Renderer>().sharedMaterial.SetColor("_Color", Color.cyan);
    }
    private void StopLightThis () {
        if (doom != null) {
            Destroy(doom);
        }
    }

    private void OnDestroy()
    {
        DoomPointsManager.RemovePoint(this);
    }
}
