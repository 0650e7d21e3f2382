/*
 * Hides the target object while the screen is narrower than the set width, and shows it again once
 * the width reaches that value.
 */
using UnityEngine;

public class ObjectHiderByResolution : MonoBehaviour
{
    public GameObject objectToHide;
    public float width;

    private int currentwidth;

    void Awake()
    {
        currentwidth = Screen.width;
        if (objectToHide != null && width > currentwidth) objectToHide.SetActive(false);
    }

    void Update()
    {
        // Only width changes are acted on, so a toggle made elsewhere lasts until the next resize.
        if (currentwidth != Screen.width)
        {
            currentwidth = Screen.width;

            if (width > currentwidth)
            {
                if (objectToHide != null) objectToHide.SetActive(false);
            }
            else
            {
                if (objectToHide != null) objectToHide.SetActive(true);
            }
        }
    }
}
