/*
 * Tracks a single active window in a static field. Enabling a window first closes the previous one
 * by invoking its close button, then registers itself and raises OnOpenOldActionWindow. Disabling
 * clears the registration only if it still points here. The static helpers act on whichever window
 * is registered and do nothing when none is, and hovering a window makes its background fully
 * opaque.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ActiveWindowController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    #region Cached variables
    public Button closeButton;
    public Image bodyBg;
    public Toggle minimizeToggle;
    public static ActiveWindowController currentActiveWindow;
    public static System.Action OnOpenOldActionWindow;
    #endregion
    [HideInInspector]
    public bool donCloseByEcape = false;
    #region Unity lifecycle methods
    /// <summary>
    /// CloseActiveWindow must run before the field is overwritten, otherwise the previous window
    /// would stay open and lose its registration.
    /// </summary>
    private void OnEnable()
    {
        CloseActiveWindow();
        currentActiveWindow = this;

        if (OnOpenOldActionWindow != null)
        {
            OnOpenOldActionWindow();
        }
    }

    public void CloseThisWindow()
    {
        if (closeButton != null)
        {
            closeButton.onClick.Invoke();
        }
    }

    private void OnDisable()
    {
        // A window disabled after another took over must not clear the newer registration.
        if (currentActiveWindow == this)
        {
            currentActiveWindow = null;
        }
    }
    #endregion

    #region Callback methods
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (bodyBg != null)
        {
            Color c = bodyBg.color;
            c.a = 1f;
            bodyBg.color = c;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }
    #endregion

    #region Static methods
    public static void CloseActiveWindow()
    {
        if (currentActiveWindow != null)
        {
            currentActiveWindow.CloseThisWindow();
        }
    }

    public static void MinimizeMaximizeActiveWindow()
    {
        if (currentActiveWindow == null)
        {
            return;
        }

        if (currentActiveWindow.minimizeToggle != null)
        {
            // Flips the registered window's toggle; a window without a toggle is left alone.
            currentActiveWindow.minimizeToggle.isOn = !currentActiveWindow.minimizeToggle.isOn;
        }
    }

    public static void MinimizeActiveWindow(bool _minimize)
    {
        if (currentActiveWindow == null)
        {
            return;
        }

        if (currentActiveWindow.minimizeToggle != null)
        {
            // The toggle's on state means not minimized, so passing true sets isOn to false.
            currentActiveWindow.minimizeToggle.isOn = !_minimize;
        }
    }
    #endregion
}
