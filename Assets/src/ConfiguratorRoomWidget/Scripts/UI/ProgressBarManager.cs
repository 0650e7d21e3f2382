/*
 * A scene singleton drives two progress displays through static calls. The first is a simple bar,
 * shown and hidden with a counter that goes up on each show and down on each hide. The second is a
 * step strip: SetProgressStep rebuilds one cloned image per step, marks the current and future
 * steps, and slides the panel in. Hide slides the panel out and deactivates it afterwards. Both
 * displays switch GLobalUI.enableGlobalUI off while shown and back on when hidden. Every static
 * call depends on Awake having stored the instance in handler first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProgressBarManager : MonoBehaviour
{
    public static ProgressBarManager handler;
    
    public GameObject logoanimator;
    public GameObject pBObject;
    public static GameObject currentAdvancedItem;
    public RectTransform activePB;
    public Text progrText;
    public Text n_Text;
    public GameObject n_Parent;
    public GameObject n_Image;
    List<GameObject> n_ProgressImages;

    private void Awake()
    {
        // The last instance to wake wins. Static calls made before any Awake see null and do
        // nothing, or report false.
        handler = this;
    }

    public static bool Showed
    {
        get
        {
            if (handler == null || handler.n_Parent == null)
                return false;
            return handler.n_Parent.activeSelf;
        }
    }

    public static void ShowProgressBar(ProgressBarItem _item)
    {
        if (_item != null && handler != null && handler.pBObject != null)
        {
            // The item's bar and text are rebound to this manager's UI, so later progress and text
            // writes on the item show up here.
            _item.activePB = handler.activePB;
            _item.txtPB = handler.progrText;
            _item.UpdateValues();
            handler.pBObject.SetActive(true);
            showProgressBar = true;
            GLobalUI.enableGlobalUI = false;
        }
        else
            showProgressBar = false;
    }

    public static void HideProgressBar()
    {
        if (handler != null)
        {
            if (handler.pBObject != null)
            {
                // Every call made while the counter is above zero deactivates the bar and
                // decrements once. After two shows, the first hide already deactivates the object
                // and leaves the counter at 1.
                if (showProgressBar)
                {
                    handler.pBObject.SetActive(false);
                    showProgressBar = false;
                    GLobalUI.enableGlobalUI = true;
                }
            }
        }

        // The logo shown by ShowAdvancedProgressBar is hidden here too, even when the simple bar
        // was never shown.
        if (currentAdvancedItem != null)
        {
            currentAdvancedItem.SetActive(false);
            GLobalUI.enableGlobalUI = true;
            if (currentAdvancedItem != null)
                currentAdvancedItem = null;
        }
    }

    static int showProgressBarCount = 0;

    static bool showProgressBar
    {
        get
        {
            if (showProgressBarCount > 0)
                return true;
            return false;
        }
        set
        {
            // True increments and false decrements, floored at zero. So Showed-style checks read
            // "at least one show not yet matched by a hide".
            if (value)
                showProgressBarCount++;
            else
            {
                if (showProgressBarCount > 0)
                    showProgressBarCount--;
            }
        }
    }

    public static void ShowAdvancedProgressBar(ProgressBarItem _item)
    {
        if (_item != null)
        {
            // The logo object is stored in currentAdvancedItem so that HideProgressBar can find it
            // and switch it off later.
            if (handler.logoanimator != null)
            {
                handler.logoanimator.SetActive(true);
                currentAdvancedItem = handler.logoanimator;
            }

            GLobalUI.enableGlobalUI = false;
        }
    }

    public static void SetProgressStep(string caption, int offset, int count)
    {
        DevDebug.LogPopDebug(string.Format("SetProgressStep: {0} {1}/{2}: {3}", LanguageManager.GetTranslateWord("step"), offset + 1, count, caption));
        if (handler == null)
            return;

        // The previous step images are destroyed and the list is rebuilt, so each call redraws the
        // whole strip from scratch.
        if(handler.n_ProgressImages != null)
        {
            for (int i = 0; i < handler.n_ProgressImages.Count; i++)
                Destroy(handler.n_ProgressImages[i]);
        }
        handler.n_ProgressImages = new List<GameObject>();

        // The slide-in only runs when the panel was hidden. Repeated step updates refresh in place
        // without animating again.
        if (!handler.n_Parent.activeSelf)
            CommonHelper.RunCoroutine(handler.AnimateNewProgressBar(true), null);

        handler.n_Parent.SetActive(true);
        // With offset 1 and count 3 this reads "<step> 2/3: caption". With a single step or none,
        // only the caption is shown.
        handler.n_Text.text = count > 1 ? string.Format("{0} {1}/{2}: {3}", 
            LanguageManager.GetTranslateWord("step"), offset + 1, count, caption) : string.Format("{0}", caption);
        // Clones of the template image go under the template's own parent. With count 0, no images
        // are made.
        for(int i = 0; i < count; i++)
        {
            GameObject go = Instantiate(handler.n_Image, handler.n_Image.transform.parent);
            go.SetActive(true);
            // The current step plays its Animation. Later steps are sent ("Active", false).
            // Earlier steps keep the template's default look.
            if(i == offset)
            {
                Animation anim = go.GetComponent<Animation>();
                if (anim != null)
                    anim.Play();
            }
            else if(i > offset)
            {
                go.SendMessage("ActivateObjectWithName", new KeyValuePair<string, bool>("Active", false),
                    SendMessageOptions.DontRequireReceiver);
            }
            handler.n_ProgressImages.Add(go);
        }
    }

    IEnumerator AnimateNewProgressBar(bool _show)
    {
        // Only the world y position moves, from -110 to 0 when showing or back when hiding. X and
        // z are kept from the start.
        float from = _show ? -110 : 0f;
        float to = _show ? 0f : -110;
        float t = 0f;
        Vector3 pos = n_Parent.transform.position;
        while(t < 1f)
        {
            pos.y = Mathf.Lerp(from, to, t);
            n_Parent.transform.position = pos;
            // t grows by five times the frame time, so the slide lasts about 0.2 seconds. The
            // final assignment snaps exactly to the target.
            t += Time.deltaTime * 5f;
            yield return null;
        }
        pos.y = to;
        n_Parent.transform.position = pos;
    }

    public static void Hide()
    {
        if (handler == null)
            return;
        // Coroutines on this component are stopped before the slide-out starts. The panel is
        // deactivated only in the completion callback, once the slide-out has finished.
        handler.StopAllCoroutines();
        CommonHelper.RunCoroutine(handler.AnimateNewProgressBar(false), () =>
        {
            handler.n_Parent.SetActive(false);
        });
    }
}
