/*
 * Keeps private slider and image fields; onMinChange always returns zero and discards assignments.
 */
using UnityEngine;
using UnityEngine.UI;

public class MinMaxSlider : MonoBehaviour
{
    private Slider min;
    private Slider max;
    private Image contentImage;

    public float onMinChange { get { return 0; } set {; } }
}
