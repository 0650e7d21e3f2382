/*
 * Fades every material on the renderer that has a _Color to hightlightColor, holds that color,
 * then fades back to the saved colors and removes itself. Start records the original colors and
 * launches the ChangeColor coroutine. DoDestroyColorChanger ends the hold, and DoRestartColor
 * replays the fade-in from the saved colors.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ColorChanger : MonoBehaviour
{
    float changeColorSpeed = 3;
	public Color hightlightColor = Color.green;

    bool doReturnColor = false;

    public Dictionary<Material, Color> savedColors;
    List<Material> matsToHightlight;

    void Start()
    {
        if (GetComponent<Renderer>() == null || GetComponent<Renderer>().sharedMaterials.Length == 0)
        {
            Destroy(this);
            return;
        }

        // Only one ColorChanger is kept per object; a second copy removes itself so the colors are
        // not saved twice.
        if (GetComponents<ColorChanger>().Length > 1)
        {
            Destroy(this);
            return;
        }

        savedColors = new Dictionary<Material, Color>();
        matsToHightlight = new List<Material>();
        // Renderer.materials returns per-renderer instances, so only this object's copies are
        // recolored.
        foreach (Material mat in GetComponent<Renderer>().materials)
        {
            if (mat.HasProperty("_Color"))
            {                               // Add Materials to List , For sorting out unique materials
                if (!matsToHightlight.Contains(mat))
                {
                    matsToHightlight.Add(mat);
                }
                if (!savedColors.ContainsKey(mat))
                {
                    savedColors.Add(mat, mat.color);
                }
            }
        }
        StartCoroutine("ChangeColor");
    }

    private void DoDestroyColorChanger()
    {
        // This only sets the flag; the coroutine sees it on its next frame, fades back and
        // destroys the component.
        doReturnColor = true;
    }
    private void DoRestartColor()
    {
        StopCoroutine("ChangeColor");
        StartCoroutine("ChangeColor");
    }

    IEnumerator ChangeColor()
    {
        doReturnColor = false;
        float time = 0;
        while (time < 1)
        {
            yield return null;
            // Each fade takes 1/changeColorSpeed seconds, about 0.33 s at the speed of 3. Lerp
            // clamps time, so the pass after the loop sets the exact highlight color even when
            // time overshoots 1.
            time += Time.deltaTime * changeColorSpeed;
            foreach (Material mat in matsToHightlight)
            {
                if (savedColors.ContainsKey(mat) && mat != null)
                    mat.color = Color.Lerp(savedColors[mat], hightlightColor, time);
            }
        }

        foreach (Material mat in matsToHightlight)
        {
            if (savedColors.ContainsKey(mat) && mat != null)
                mat.color = Color.Lerp(savedColors[mat], hightlightColor, time);
        }

        while (!doReturnColor)
        {
            // Coroutines keep running when the component is disabled, so disabling it also ends
            // the hold and starts the fade back.
            if (!enabled)
                break;

            yield return null;
            
        }

        time = 0;
        while (time < 1)
        {
            yield return null;
            time += Time.deltaTime * changeColorSpeed;
            foreach (Material mat in matsToHightlight)
            {
                if (savedColors.ContainsKey(mat) && mat != null)
                    mat.color = Color.Lerp(hightlightColor, savedColors[mat], time);

            }
        }

        foreach (Material mat in matsToHightlight)
        {
            if (savedColors.ContainsKey(mat) && mat != null)
                mat.color = savedColors[mat];
        }

        savedColors.Clear();
        matsToHightlight.Clear();

        Destroy(this);
    }
}
