/*
 * Holds a progress fraction and a caption for a progress bar, and pushes them onto a bar
 * RectTransform and a Text. ProgressBarManager.ShowProgressBar binds these before it calls
 * UpdateValues.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class ProgressBarItem  {

    public RectTransform activePB;

    private float progress_local;
    public float progress
    {
        get { return progress_local; }
        set
        {
            progress_local = value;
            if(activePB != null)
            {
                // The bar width is the parent's width times progress, so 0.5 in a 300-wide parent
                // gives 150. The height is kept.
                activePB.sizeDelta = new Vector2((activePB.transform.parent as RectTransform).rect.width * progress_local, activePB.sizeDelta.y);
            } 
        }
    }

    private string text_local = "";
    public string text
    {
        get { return text_local; }
        set
        {
            text_local = value;
            if  (txtPB != null)
            {
                txtPB.text = text_local;
            }
        }
    }

    public Rect rect;
    public Text txtPB;

    public int imgHeight;
    public int imgWidth;

    public string result = String.Empty;

    public void UpdateValues()
    {
        if (txtPB != null)
        {
            txtPB.text = text_local;
        }
        if(activePB != null)
        {
            // This path scales a fixed 285 instead of the parent's width, so a progress of 0.4
            // gives a width of 114.
            activePB.sizeDelta = new Vector2(285 * progress_local, activePB.sizeDelta.y);
        }
    }
}
