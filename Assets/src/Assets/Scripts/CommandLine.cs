/*
 * Keeps the CommandLine instance that last ran Awake in a static handler so that static setters
 * can reach it. Enabled switches the component on or off, and SetOutValue stores a string in
 * strValue; both do nothing while handler is null.
 */
using UnityEngine;
using UnityEngine.UI;

public class CommandLine : MonoBehaviour
{
    public delegate void CommandLineDelegate(float val);

    private static CommandLine handler;
    private static CommandLineDelegate lastCommandFunction;
    private string strValue = string.Empty;

    bool pressed = false;
    //  ------------------------------------------------------------
    public static bool Enabled
    {
        set
        {
            if (handler != null)
            {
                handler.enabled = value;
            }
        }
    }

    public static CommandLineDelegate LastCommandFunction
    {
        set { lastCommandFunction = value; }
    }

    public static string SetOutValue
    {
        set
        {
            if (handler == null)
            {
                return;
            }
            handler.strValue = value;
        }
    }

    private void Awake()
    {
        // The component starts disabled until something, such as the Enabled setter, turns it on.
        enabled = false;
        handler = this;
    }
    //  ------------------------------------------------------------
}
