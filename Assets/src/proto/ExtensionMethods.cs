/*
 * Gathers standalone extension helpers for GameObjects, transforms, vectors, colours, UI Toolkit
 * elements, meshes, string parsing and UI controls. Camera-facing rotations and component checks
 * work on scene objects. Tolerance-based equality for vectors, quaternions, colours and lists is
 * built on Approximately and is reused by ContainsAp. Hashtable conversions keyed by component
 * name are also provided. The uGUI and TextMeshPro setters change a control's value without
 * running inspector-assigned listeners, each restoring those listeners afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;
using UnityEngine.UI;

public static class Extensions
{
    #region GameObject
    /// <summary>
    /// Calls SetActive only when the state differs, skipping redundant activation changes.
    /// </summary>
    public static void SetActiveIfNot(this GameObject g, bool _active)
    {
        if (g.activeSelf != _active)
        {
            g.SetActive(_active);
        }
    }
    #endregion
    #region Transform
    public static void LookAtCam(this Transform tr, Camera cam)
    {
        // Points the object's forward axis opposite the camera's forward, with the camera's up, so
        // the object stays parallel to the view plane.
        tr.rotation = Quaternion.LookRotation(-cam.transform.forward, cam.transform.up);
    }
    #endregion
    #region Renderer
    public static void LookAtCamByNormal(this Transform tr, Camera cam, Vector3 normal)
    {
        Vector3 camForward = cam.transform.forward;
        // Uses a zero-length normal as the camera's forward. Otherwise it flips the normal into
        // the camera's hemisphere, e.g. a normal facing the camera is negated.
        Vector3 n = normal.sqrMagnitude.Approximately(0, 0.000001f) ? camForward : normal * Mathf.Sign(Vector3.Dot(camForward, normal));
        // When -n is nearly parallel to the camera's up (|dot| at least 0.99), LookRotation has no
        // stable answer, so the rotation is left as it was.
        if (Mathf.Abs(Vector3.Dot(-n, cam.transform.up))<0.99f)
        {
            tr.rotation = Quaternion.LookRotation(-n, cam.transform.up);
        }
        
    }
    public static bool Enabled<T>(this GameObject go) where T : Component
    {
        if (go == null)
        {
            return false;
        }
        T component = go.GetComponent<T>();

        if (component == null)
        {
            return false;
        }
        // Only Renderer, Collider and MonoBehaviour are checked for enabled; any other component
        // type returns false even when present.
        if (component is Renderer) { return (component as Renderer).enabled; }
        if (component is Collider) { return (component as Collider).enabled; }
        if (component is MonoBehaviour) { return (component as MonoBehaviour).enabled; }

        return false;
    }
    #endregion
    #region Vector3
    public static Vector3 Multiply(this Vector3 a, Vector3 b)
    {
        return new Vector3(a.x * b.x, a.y * b.y, a.z*b.z);
    }
    public static Vector2 Multiply(this Vector2 a, Vector2 b)
    {
        return new Vector2(a.x * b.x, a.y * b.y);
    }
    public static Vector3 LowBorder(this Vector3 a, float _min)
    {
        // Clamps each component from below, e.g. (-1, 0.5, 2) with 0 gives (0, 0.5, 2).
        return new Vector3(Mathf.Max(a.x, _min), Mathf.Max(a.y, _min), Mathf.Max(a.z, _min));
    }
    #endregion
  public static float Magnitude(float a, float b)
    {
        return Mathf.Sqrt(a * a + b * b);
    }
    public static bool Approximately(this float a, float b, float accuracy = 0.000001f)
    {
        // True only when the difference is strictly below accuracy. Near 1000 the float step is
        // larger than the default 1e-6, so such values match only when exactly equal.
        return Mathf.Abs(a - b) < accuracy;
    }
    public static bool EqualsAp(this Vector3 v, Vector3 v1, float accuracy = 0.000001f)
    {
        return Approximately(v.x, v1.x, accuracy) && Approximately(v.y, v1.y, accuracy) && Approximately(v.z, v1.z, accuracy);
    }
    public static bool EqualsAp(this Vector2 v, Vector2 v1, float accuracy = 0.000001f)
    {
        return Approximately(v.x, v1.x, accuracy) && Approximately(v.y, v1.y, accuracy);
    }
    public static bool EqualsAp(this Quaternion v, Quaternion v1, float accuracy = 0.000001f)
    {
        return Approximately(v.x, v1.x, accuracy) 
            && Approximately(v.y, v1.y, accuracy) 
            && Approximately(v.z, v1.z, accuracy) 
            && Approximately(v.w, v1.w, accuracy);
    }
    public static bool EqualsAp(this List<Vector3> l1, List<Vector3> l2, float accuracy = 0.000001f)
    {
        // Two null lists count as equal, while one null or differing counts do not. Otherwise
        // elements are compared pairwise in order.
        if (l1 == null && l2 == null)
        {
            return true;
        }
        if (l1 == null || l2 == null || l1.Count != l2.Count)
        {
            return false;
        }
        for (int i = 0; i < l1.Count; i++)
        {
            if (!l1[i].EqualsAp(l2[i], accuracy))
            {
                return false;
            }
        }
        return true;
    }
    public static bool EqualsAp(this Color v, Color v1)
    {
        const float accuracy = 0.000001f;
        return Approximately(v.r, v1.r, accuracy) && Approximately(v.g, v1.g, accuracy) && Approximately(v.b, v1.b, accuracy) && Approximately(v.a, v1.a, accuracy);
    }
    #region Hashtable
    public static Hashtable ToHashtable(this Vector3 v)
    {
        // Keys are the component names and the values are boxed floats.
        return new Hashtable()
        {
             { "x", v.x},
            { "y", v.y},
            { "z", v.z},
        };
    }
    public static Hashtable ToHashtable(this Quaternion v)
    {
        return new Hashtable()
        {
             { "x", v.x},
            { "y", v.y},
            { "z", v.z},
            { "w", v.w},
        };
    }
    public static bool EqualsAp(this Vector2 v, Vector2 v1)
    {
        // Uses Mathf.Approximately rather than a fixed tolerance. A call EqualsAp(v1) on a Vector2
        // binds here, since C# prefers the overload needing no default argument.
        return Mathf.Approximately(v.x, v1.x) && Mathf.Approximately(v.y, v1.y);
    }
    public static Hashtable ToHashtable(this Vector2 v)
    {
        return new Hashtable()
        {
             { "x", v.x},
            { "y", v.y},
        };
    }    
    public static Hashtable ToHashtable(this Color v)
    {
        return new Hashtable()
        {
             { "r", v.r},
            { "g", v.g},
            { "b", v.b},
            { "a", v.a},
        };
    }
    #endregion
    

    public static void SetVisible(this VisualElement _el, bool visible)
    {
        // None removes the element from layout rather than merely hiding it; Flex restores it.
        _el.style.display = visible? DisplayStyle.Flex : DisplayStyle.None;
    }
    public static void SetBGTexture(this VisualElement visualElement, Texture2D texture2D)
    {
        visualElement.style.backgroundImage = texture2D;
    }
    public static void SetResizeCursor(this Label _el)
    {
        // Loads the cursor texture from Resources on every call; the hotspot sits 10 pixels in on
        // each axis.
        _el.style.cursor = new StyleCursor(new UnityEngine.UIElements.Cursor() { texture = Resources.Load<Texture2D>("i_resizecursor"), hotspot = new Vector2(10, 10) });
    }
    public static bool IsDrawn(this VisualElement _el)
    {
        // Checks only the element's own resolved display, so a hidden ancestor goes unnoticed
        // here.
        return _el.resolvedStyle.display == DisplayStyle.Flex;
    }
    public static bool IsDrawnInHierarchy(this VisualElement _el)
    {
        // Before layout the content rect is NaN, and under a hidden ancestor it collapses to zero
        // size; either case reports not drawn.
        Rect rect = _el.contentRect;
        return !float.IsNaN(rect.width) &&
            !Mathf.Approximately(rect.width, 0) &&
            !Mathf.Approximately(rect.height, 0);
    }
    #region List<Vector3>
    public static int ContainsAp(this List<Vector3> vs, Vector3 v)
    {
        // Returns the index of the first approximately equal vector, or -1 when none matches.
        for (int i = 0; i < vs.Count; i++)
        {
            if (vs[i].EqualsAp(v))
            {
                return i;
            }
        }
        return -1;
    }
    public static int ContainsAp(this List<Vector2> vs, Vector2 v)
    {
        for (int i = 0; i < vs.Count; i++)
        {
            // Binds to the Mathf.Approximately overload of Vector2 EqualsAp, not the fixed 1e-6
            // one.
            if (vs[i].EqualsAp(v))
            {
                return i;
            }
        }
        return -1;
    }
    #endregion
    #region Mesh
    public static void Dispose<T>(this List<T> a)
    {
        // Empties the list's contents; a null list is ignored.
        if (a == null)
        {
            return;
        }
        a.Clear();
        a = null;
    }
    public static void SetMesh(this MeshFilter mf, Mesh ms)
    {
        // Points the filter, and any MeshCollider on the same object, at the new mesh. It then
        // destroys the previous shared mesh, which Object.Destroy does at the end of the frame.
        Mesh m = mf.sharedMesh;
        mf.sharedMesh = ms;
        if (mf.gameObject.GetComponent<MeshCollider>() != null)
        {
            mf.gameObject.GetComponent<MeshCollider>().sharedMesh = ms;
        }
        UnityEngine.Object.Destroy(m);
    }
    #endregion
    #region parser
    public static Vector3 ParseVector(this string str)
    {
        Vector3 v = new Vector3();
        // Strips parentheses and spaces and splits on commas, parsing with the en-US format so the
        // dot is the decimal separator. A component that fails to parse stays 0, e.g. "(1.5, 2,
        // x)" gives (1.5, 2, 0).
        string[] ds = str.Replace(")", "").Replace("(", "").Replace(" ", "").Split(',');
        if (ds.Length > 0)
        {
            float r = 0;
            if (float.TryParse(ds[0], NumberStyles.Float, new CultureInfo("en-US", false), out r))
            {
                v.x = r;
            }
            if (ds.Length > 1)
            {
                if (float.TryParse(ds[1], NumberStyles.Float, new CultureInfo("en-US", false), out r))
                {
                    v.y = r;
                }
                if (ds.Length > 2)
                {
                    if (float.TryParse(ds[2], NumberStyles.Float, new CultureInfo("en-US", false), out r))
                    {
                        v.z = r;
                    }
                }
            }
        }
        return v;
    }
    public static Vector2 ParseVector2(this string str, Vector2 def = default(Vector2))
    {
        Vector2 v = def;
        string[] ds = str.Replace(")", "").Replace("(", "").Replace(" ", "").Split(',');
        if (ds.Length > 0)
        {
            // float.Parse throws on bad input, including an empty string, which Split returns as
            // one empty element. A missing second value keeps def.y, e.g. "(3)" with def (0, 7)
            // gives (3, 7).
            v.x = float.Parse(ds[0], new CultureInfo("en-US", false));
            if (ds.Length > 1)
            {
                v.y = float.Parse(ds[1], new CultureInfo("en-US", false));
            }
        }
        return v;
    }
    public static Color ParseColor(this string str)
    {
        // Starts from white, so components not given stay 1, e.g. "(0.2,0.4,0.6)" keeps alpha 1.
        Color v = Color.white;
        string[] ds = str.Replace(")", "").Replace("(", "").Replace(" ", "").Split(',');
        if (ds.Length > 0)
        {
            v.r = CUtility.ToFloat(ds[0], 1);
            if (ds.Length > 1)
            {
                v.g = CUtility.ToFloat(ds[1], 1);
            }
            if (ds.Length > 2)
            {
                v.b = CUtility.ToFloat(ds[2], 1);
            }
            if (ds.Length > 3)
            {
                v.a = CUtility.ToFloat(ds[3], 1);
            }
        }
        return v;
    }
    #endregion
    #region component
    public static T AddComponentIfNotExists<T> (this GameObject go) where T : Component
    {
        // Returns the existing component when one is present instead of adding another.
        T v = go.GetComponent<T>();
        if (v == null)
        {
            v = go.AddComponent<T>();
        }
        return v;
    }
    public static void DestroyComponent<T>(this GameObject go) where T : Component
    {
        if (go.GetComponent<T>() != null)
        {
            // Removes only the first component of type T, immediately rather than at the end of
            // the frame.
            UnityEngine.Object.DestroyImmediate(go.GetComponent<T>());
        }
    }
    #endregion
    #region transform
    public static int GetSiblingIndexW(this Transform child)
    {
        var parent = child.parent;
        if (parent == null) { return 0; }
        // Searches linearly by instance ID; both a root transform and a child not found give 0.
        for (int i = 0; i < parent.childCount; i++)
        {
            if (child.GetInstanceID() == parent.GetChild(i).GetInstanceID())
            {
                return i;
            }
        }
        return 0;
    }
    #endregion
    #region UI Controls
    public static void SetValue(this Dropdown _dd, int _value)
    {
        if (_dd == null)
        {
            return;
        }
        if (_dd.onValueChanged == null)
        {
            _dd.value = _value;
            return;
        }

        // Turns off persistent listeners, those assigned in the inspector, while the value
        // changes. Listeners added from code with AddListener are not persistent and still fire.
        for (int i = 0; i < _dd.onValueChanged.GetPersistentEventCount(); i++)
        {
            _dd.onValueChanged.SetPersistentListenerState(i, UnityEventCallState.Off);
        }
        _dd.value = _value;

        _dd.RefreshShownValue();

        // Listeners come back as RuntimeOnly whatever their earlier state, so any that were Off or
        // EditorAndRuntime before the call end up RuntimeOnly.
        for (int i = 0; i < _dd.onValueChanged.GetPersistentEventCount(); i++)
        {
            _dd.onValueChanged.SetPersistentListenerState(i, UnityEventCallState.RuntimeOnly);
        }
    }
    public static void SetValue(this TMP_Dropdown _dd, int _value)
    {
        if (_dd == null)
        {
            return;
        }
        if (_dd.onValueChanged == null)
        {
            _dd.value = _value;
            return;
        }

        // Uses the same muting and restoring of persistent listeners as the uGUI Dropdown
        // overload.
        for (int i = 0; i < _dd.onValueChanged.GetPersistentEventCount(); i++)
        {
            _dd.onValueChanged.SetPersistentListenerState(i, UnityEventCallState.Off);
        }
        _dd.value = _value;
        _dd.RefreshShownValue();

        for (int i = 0; i < _dd.onValueChanged.GetPersistentEventCount(); i++)
        {
            _dd.onValueChanged.SetPersistentListenerState(i, UnityEventCallState.RuntimeOnly);
        }
    }
    public static void SetText(this InputField _input, string _value, bool _validate = true)
    {
        if (_input == null)
        {
            return;
        }
        if (_input.onValueChanged == null)
        {
            if (!_input.text.Equals(_value))
            {
                _input.text = _value;
            }
            return;
        }
        InputField.OnValidateInput _oviInput = null;
        // With _validate false, onValidateInput is detached so the new text is not passed through
        // it. It is reattached after the listeners are restored.
        if (!_validate)
        {
            _oviInput = _input.onValidateInput;
            _input.onValidateInput = null;
        }
        for (int i = 0; i < _input.onValueChanged.GetPersistentEventCount(); i++)
        {
            _input.onValueChanged.SetPersistentListenerState(i, UnityEventCallState.Off);
        }

        if (!_input.text.Equals(_value))
        {
            _input.text = _value;
        }

        for (int i = 0; i < _input.onValueChanged.GetPersistentEventCount(); i++)
        {
            _input.onValueChanged.SetPersistentListenerState(i, UnityEventCallState.RuntimeOnly);
        }
        if (!_validate)
        {
            _input.onValidateInput = _oviInput;
        }
    }
    public static void SetText(this TMP_InputField _input, string _value)
    {
        if (_input == null)
        {
            return;
        }
        if (_input.onValueChanged == null)
        {
            _input.text = _value;            
            return;
        }

        for (int i = 0; i < _input.onValueChanged.GetPersistentEventCount(); i++)
        {
            _input.onValueChanged.SetPersistentListenerState(i, UnityEventCallState.Off);
        }

        // Unlike the InputField overload, this assigns even unchanged text and never bypasses
        // validation.
        _input.text = _value;

        for (int i = 0; i < _input.onValueChanged.GetPersistentEventCount(); i++)
        {
            _input.onValueChanged.SetPersistentListenerState(i, UnityEventCallState.RuntimeOnly);
        }
    }
    public static void SetValue(this UnityEngine.UI.Toggle _toggle, bool _value)
    {
        if (_toggle == null)
        {
            return;
        }
        if (_toggle.onValueChanged == null)
        {
            _toggle.isOn = _value;
            return;
        }
        // SetIsOnWithoutNotify silences every listener, persistent or runtime, unlike the other
        // setters here.
        _toggle.SetIsOnWithoutNotify(_value);
        // Tells a ToggleHelper under the toggle, active or not, the new state directly. Otherwise
        // it sends OnToggleSet to the toggle's own object, where a missing receiver is not an
        // error.
        ToggleHelper toggleHelper = _toggle.GetComponentInChildren<ToggleHelper>(true);
        if (toggleHelper != null)
        {
            toggleHelper.OnToggleSet(_value);
        }
        else
        {
            _toggle.SendMessage("OnToggleSet", _value, SendMessageOptions.DontRequireReceiver);
        }
    }
    public static void SetValue(this UnityEngine.UI.Slider _slider, float _value)
    {
        if (_slider == null)
        {
            return;
        }
        if (_slider.onValueChanged == null)
        {
            _slider.value = _value;
            return;
        }
        // Uses the same persistent-listener muting as the Dropdown setters; runtime listeners
        // still see the change.
        for (int i = 0; i < _slider.onValueChanged.GetPersistentEventCount(); i++)
        {
            _slider.onValueChanged.SetPersistentListenerState(i, UnityEventCallState.Off);
        }

        _slider.value = _value;

        for (int i = 0; i < _slider.onValueChanged.GetPersistentEventCount(); i++)
        {
            _slider.onValueChanged.SetPersistentListenerState(i, UnityEventCallState.RuntimeOnly);
        }
    }
    #endregion
}
