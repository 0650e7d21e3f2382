using System.Globalization;
using UnityEngine;

// The application's window: its title, menu, size and place. On this platform the window is the player's
// Screen: maximized means it fills the display; its place on the display is kept here.
public static class WindowApplicationHandler
{
    static string windowTitle = string.Empty;
    static bool menuRemoved = false;
    static int windowX = 0, windowY = 0;
    static int normalWidth = 0, normalHeight = 0;

    /// <summary>
    /// Counts as maximized when the player's size reaches the display's current resolution on both
    /// axes, not only when it is equal to it.
    /// </summary>
    public static bool IsMaximized => Screen.width >= Screen.currentResolution.width && Screen.height >= Screen.currentResolution.height;

    // Takes the window as it is at the start (or before closing) as the one the other calls work on.
    public static void SetBeginWindow()
    {
        // Only a non-maximized size is stored, so NormalizeWindow never brings back a size that
        // fills the display.
        if (!IsMaximized)
        {
            normalWidth = Screen.width;
            normalHeight = Screen.height;
        }
    }

    public static void RemoveMenu()
    {
        menuRemoved = true;
    }

    public static void ReturnMenu()
    {
        menuRemoved = false;
    }

    public static void SetWindowTitle(string title)
    {
        windowTitle = title ?? string.Empty;
        Debug.Log("Window title: " + windowTitle);
    }

    public static void MaximizeWindow()
    {
        if (!IsMaximized)
        {
            normalWidth = Screen.width;
            normalHeight = Screen.height;
        }
        // A maximized window starts at the display's origin, so GetWindowRectString reports 0,0
        // for it.
        windowX = 0;
        windowY = 0;
        Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, false);
    }

    // Gives the maximized window back its normal size (three quarters of the display when it never had one).
    public static void NormalizeWindow()
    {
        // A stored size counts only when it is positive and smaller than the display. For example,
        // a 1920x1080 display with nothing stored gives 1440x810.
        int w = normalWidth > 0 && normalWidth < Screen.currentResolution.width ? normalWidth : Screen.currentResolution.width * 3 / 4;
        int h = normalHeight > 0 && normalHeight < Screen.currentResolution.height ? normalHeight : Screen.currentResolution.height * 3 / 4;
        Screen.SetResolution(w, h, false);
    }

    // "x,y,width,height" of the window, as SetWindowRect reads it.
    public static string GetWindowRectString()
    {
        return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", windowX, windowY, Screen.width, Screen.height);
    }

    public static void SetWindowRect(string rect)
    {
        if (string.IsNullOrEmpty(rect)) return;
        string[] parts = rect.Split(',');
        if (parts.Length < 4) return;
        if (!int.TryParse(parts[0], out int x) || !int.TryParse(parts[1], out int y) || !int.TryParse(parts[2], out int w) || !int.TryParse(parts[3], out int h)) return;
        // A zero or negative size rejects the whole string, so position and normal size stay as
        // they were.
        if (w <= 0 || h <= 0) return;
        windowX = x;
        windowY = y;
        // The restored size becomes the normal size that NormalizeWindow returns to.
        normalWidth = w;
        normalHeight = h;
        Screen.SetResolution(w, h, false);
    }
}
