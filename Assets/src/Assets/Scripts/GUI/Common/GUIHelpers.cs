using System;
using UnityEngine;

/// <summary>
/// Helpers of the GUI code: the event callback type of pointer helpers, and scopes that set GUI.enabled or
/// GUI.color for a block of immediate-mode GUI and put the old value back at its end.
/// </summary>
public static class GUIHelpers
{
    public delegate void OnEvent();

    /// <summary>
    /// Use in a using block. The old GUI.enabled is captured at construction and put back on
    /// Dispose, so nested scopes unwind in reverse order.
    /// </summary>
    public class SetEnabled : IDisposable
    {
        readonly bool old;

        public SetEnabled(bool enabled)
        {
            old = GUI.enabled;
            GUI.enabled = enabled;
        }

        public void Dispose()
        {
            GUI.enabled = old;
        }
    }

    /// <summary>
    /// Same pattern for GUI.color: the tint in effect before the scope comes back even if the block
    /// throws.
    /// </summary>
    public class SetColor : IDisposable
    {
        readonly Color old;

        public SetColor(Color color)
        {
            old = GUI.color;
            GUI.color = color;
        }

        public void Dispose()
        {
            GUI.color = old;
        }
    }
}
