// Stand-in for the HighlightingSystem asset's HighlightableObject (marks an object that can be drawn with an outline glow): drawing is not rebuilt; the component only marks the object.
using UnityEngine;

public class HighlightableObject : MonoBehaviour
{
}
