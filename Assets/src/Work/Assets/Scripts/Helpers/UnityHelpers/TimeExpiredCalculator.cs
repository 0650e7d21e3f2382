/*
 * Accumulates the seconds a user spends giving input, capping idle gaps at 10 seconds. It tracks a
 * separate total for time while a widget panel is open. OnActiveChange fires when the 10-second
 * activity window opens or closes.
 */
using UnityEngine;
using System.Collections;

public class TimeExpiredCalculator : MonoBehaviour
{
    public static System.Action<bool> OnActiveChange;

    const float delayTime = 10f;
    void Start()
    {
        StartCoroutine(CalcExpiredTime());
    }

    IEnumerator CalcExpiredTime()
    {
        bool prevActive = IsActive;
        timeExpired = 0f;
        while (true)
        {
            yield return null;
            if (!Application.isFocused)
            {
                continue;
            }

            // For example, 30 idle seconds followed by a key press add only 10 seconds; before
            // Reset, lastActimeTime is 0, so the first input also adds at most 10.
            if (Input.anyKey || IsMouse)
            {
                float d = Time.realtimeSinceStartup - lastActimeTime;
                if (d > delayTime)
                {
                    d = delayTime;
                }
                timeExpired += d;
                if (WidgetGUICOntroller.OneOfPanelsIsOpened)
                {
                    timeExpiredWidget += d;
                }
                lastActimeTime = Time.realtimeSinceStartup;
            }
            // Checked every frame, even without input, so the event fires when 10 seconds pass
            // with no activity.
            if (IsActive != prevActive)
            {
                prevActive = IsActive;
                OnActiveChange?.Invoke(prevActive);
            }
        }
    }

    /// <summary>
    /// Reading this updates the stored position, so a second read in the same frame reports no
    /// movement.
    /// </summary>
    static bool IsMouse
    {
        get
        {
            bool isMoved = !prevMousePos.EqualsAp(Input.mousePosition);
            prevMousePos = Input.mousePosition;
            return isMoved;
        }
    }

    static float timeExpired = 0f;
    static float timeStart = 0f;
    static float lastActimeTime = 0f;
    static float timeExpiredWidget = 0f;

    static Vector2 prevMousePos = Vector2.zero;
    public static void Reset()
    {
        timeExpired = 0f;
        timeExpiredWidget = 0f;
        lastActimeTime = timeStart = Time.realtimeSinceStartup;
        prevMousePos = Input.mousePosition;
    }

    public struct TimeExpiredValue
    {
        public int timeExpiredTotal;
        public int timeExpiredWidget;
    }
    /// <summary>
    /// Reading truncates both totals to whole seconds and resets the counters, so each read returns
    /// only the time since the previous read.
    /// </summary>
    public static TimeExpiredValue TimeExpired
    {
        get
        {
            TimeExpiredValue result = new TimeExpiredValue()
            {
                timeExpiredTotal = (int)timeExpired,
                timeExpiredWidget = (int)timeExpiredWidget
            };
            Reset();
            return result;
        }
    }

    public static bool IsActive
    {
        get
        {
            return Time.realtimeSinceStartup - lastActimeTime < delayTime;
        }
    }
}
