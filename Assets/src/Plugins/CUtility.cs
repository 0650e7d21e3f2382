/*
 * Collects static extension helpers for a Unity scene of plan objects, their 3D instances,
 * material configs and UI, plus JSON-style Hashtable access, string parsing, hierarchy searches
 * and small math and texture routines. Most lookups start from a GameObject and walk up or down
 * the Transform tree: the walk-up finds a POPObject through ShowHintClickMe and Reference22D
 * links, and the walk-down resolves material configs by surface id or renderer. The Hashtable
 * readers share one chain: TryGetValue returns the default on a missing or null entry, TryGetFloat
 * and TryGetInt convert, and the vector and colour readers build on them. The only shared state is
 * the en-US culture used for float parsing and a per-thread set of types that ToSLog is dumping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using UnityEngine;
using ModelsEngine.Data;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.EventSystems;
using UnityEngine.Experimental.Rendering;

using System.IO.Compression;
using System.IO;
using System.Reflection;
using System.Linq;
/// <summary>
/// Every member is static, and most are extension methods, so callers write go.GetPOPObject() or
/// hash.TryGetFloat("x") and never hold an instance.
/// </summary>
public static class CUtility
{
    public static int CircleIndex<T>(this ICollection<T> enumerable, int n) where T : class
    {
        // The index math lives in TriangulatorD.GetCircleIndex; this wrapper only supplies n and
        // the collection's Count.
        return TriangulatorD.GetCircleIndex(n, enumerable.Count);
    }

    public static bool TryGetValueFromModifers(this Lot lot, string vName, out string res)
    {
        // A null lot gives a null result. Otherwise the modifier value is read with an
        // empty-string fallback, so a missing modifier and an empty one both make the method
        // return false.
        res = lot == null ? null : lot.Get2DModifierValue(vName, "");
        return !string.IsNullOrEmpty(res);
    }
    public static T[] Concat<T>(this T[] x, T[] y)
    {
        // If either array is null, x comes back unchanged. A null x yields null, and a null y
        // yields the same x reference.
        if (x == null || y == null) return x;
        int oldLen = x.Length;
        // Array.Resize allocates a new array and leaves the caller's original untouched, so the
        // result must be taken from the return value. For example, [1,2] and [3] give a new
        // [1,2,3].
        Array.Resize<T>(ref x, x.Length + y.Length);
        Array.Copy(y, 0, x, oldLen, y.Length);
        return x;
    }
    public static T FindObjectOfType<T>()
    {
        T returnObj = default(T);

        // Loaded scenes are searched in SceneManager order and, within each, root objects in
        // order. The first match wins, and default(T) is returned when nothing matches.
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene scn = SceneManager.GetSceneAt(i);
            if (scn.isLoaded)
            {
                var gameObjects = scn.GetRootGameObjects();

                foreach (var go in gameObjects)
                {
                    // Passing true includes inactive children, so a component on a disabled object
                    // is still found.
                    returnObj = go.GetComponentInChildren<T>(true);
                    if (returnObj != null)
                        return returnObj;
                }
            }
        }

        return returnObj;
    }

    public static Room GetRoom(this POPObject pobj)
    {
        if (pobj == null)
            return null;
        // myRoom serves as a cache: it is recomputed with UpdateMyRoom only when it is still null,
        // so a room that was stale but set is returned as it is.
        if (pobj.myRoom != null)
            return pobj.myRoom;
        pobj.UpdateMyRoom();
        return pobj.myRoom;
    }

    public static bool IsTransparent(this MaterialContainer matCont)
    {
        if (matCont == null)
            return false;
        // The check is a case-sensitive substring match on the container name, so "glass_01"
        // counts as transparent and "Glass" does not.
        return matCont.name.Contains("glass") || matCont.name.Contains("steklo") || matCont.name.Contains("mattet") || matCont.name.Contains("transpmat");
    }

    public static GameObject GetInstance3d(this POPObject pobj, string surId)
    {
        GameObject instance3dGO = null;
        // The surface id selects which 3D object represents the surface. A wall-plan id without
        // "_p1" or "_p2" leaves the result null, and so does a wall-plan whose matching part field
        // is unset.
        if (pobj is UFWallsPlan)
        {
            if (surId.Contains("_p1"))
                instance3dGO = (pobj as UFWallsPlan).solidWallPart1;
            else if (surId.Contains("_p2"))
                instance3dGO = (pobj as UFWallsPlan).solidWallPart2;
        }
        else if (pobj is Room)
        {
            // For rooms the match is case-insensitive: any id containing "ceil" maps to the
            // ceiling object, and every other id falls back to the floor.
            if (surId.ToLower().Contains("ceil"))
                instance3dGO = (pobj as Room).ceilGOF;
            else
                instance3dGO = (pobj as Room).floorGO;
        }
        else if (pobj is UFDoor)
        {
            // For doors a DoorRootChanger can redirect to a separate root. Without one, or with a
            // null root, the door's own instance object is used.
            DoorRootChanger drc = pobj.instanceGO.GetComponent<DoorRootChanger>();
            if (drc != null && drc.root != null)
            {
                instance3dGO = drc.root;
            }
            else
            {
                instance3dGO = pobj.instanceGO;
            }
        }
        else
        {
            instance3dGO = pobj.instanceGO;
        }
        return instance3dGO;
    }

    public static MeshMatConfig GetMeshMatConfig(this POPObject pobj, string surId)
    {
        // The surface id resolves the 3D object first, and the config is then looked up on that
        // object's MaterialSetter.
        GameObject instance3dGO = GetInstance3d(pobj, surId);

        if (instance3dGO == null)
            return null;
        MaterialSetter materialSetter = instance3dGO.GetComponent<MaterialSetter>();
        if (materialSetter == null)
        {
            // When the 3D object has no MaterialSetter of its own, its ShowHintClickMe's forGO is
            // tried as the holder of the setter.
            ShowHintClickMe shc = instance3dGO.GetComponent<ShowHintClickMe>();
            if (shc != null)
            {
                materialSetter = shc.forGO.GetComponent<MaterialSetter>();
            }
        }
        if (materialSetter == null || materialSetter.confs == null)
        {
            return null;
        }
        for (int i = 0; i < materialSetter.confs.Count; i++)
        {
            // The first config whose id equals surId exactly, compared ordinal and case-sensitive,
            // is returned. Duplicate ids therefore resolve to the earliest entry.
            if (materialSetter.confs[i].id.Equals(surId))
            {
                return materialSetter.confs[i];
            }
        }
        return null;
    }

    public static MeshMatConfig GetMeshMatConfig(this POPObject pobj, Renderer mr)
    {
        // This overload matches by renderer rather than by id. It scans every MaterialSetter of
        // the object in order and returns the first config bound to that renderer.
        var matSetters = pobj.GetMaterialSetters();
        if (matSetters == null)
            return null;
        for (int cm = 0; cm < matSetters.Length; cm++)
        {
            if (matSetters[cm] == null)
                continue;
            if (matSetters[cm].confs == null)
                continue;
            for (int i = 0; i < matSetters[cm].confs.Count; i++)
            {
                if (matSetters[cm].confs[i].mr == null)
                    continue;
                if (matSetters[cm].confs[i].mr.Equals(mr))
                {
                    return matSetters[cm].confs[i];
                }
            }
        }
        return null;
    }

    public static bool HasReplacedElement(this POPObject pobj, string dummName, string catalogType)
    {
        if (pobj.lot == null)
            return false;
        // Each "ReplaceableElement" modifier value is expected to be a JSON object string. Entries
        // that fail to decode yield null and are skipped.
        List<string> sl = pobj.lot.Get2DModifierValues("ReplaceableElement");
        if (sl == null)
            return false;
        for (int i = 0; i < sl.Count; i++)
        {
            Hashtable ht = JSON.JsonDecodeH(sl[i]);
            // An entry counts only when both its "dumName" and its "type" match. A missing key
            // reads as an empty string, so it cannot match a non-empty argument.
            if (ht != null && ht.TryGetValue("dumName", string.Empty).ToString().Equals(dummName) && ht.TryGetValue("type", string.Empty).ToString().Equals(catalogType))
            {
                return true;
            }
        }
        return false;
    }

    public static CanvasGroup MyCanvasGroup(this UIBehaviour beh)
    {

        // The nearest CanvasGroup is used: first one on the object itself, then the closest
        // ancestor. Null is returned when the whole chain has none.
        CanvasGroup cg = beh.gameObject.GetComponent<CanvasGroup>();
        if (cg != null)
            return cg;
        else
        {
            for (Transform trans = beh.transform.parent; trans != null; trans = trans.parent)
            {
                cg = trans.GetComponent<CanvasGroup>();
                if (cg != null)
                    return cg;
            }
        }
        return null;
    }

    public static void SetMyCanvasGroupInteractable(this UIBehaviour beh, bool val, float alpha = 1)
    {
        CanvasGroup cg = beh.MyCanvasGroup();
        if (cg != null)
        {
            // The interactable flag is written only when it changes. Alpha is written on every
            // call, so a call that passes no alpha resets the group to fully opaque.
            if (cg.interactable != val)
            {
                cg.interactable = val;
            }
            cg.alpha = alpha;
        }
    }

    public static void SetMySelectableInteractable(this GameObject beh, bool val)
    {
        Selectable sa = beh.GetComponent<Selectable>();
        if (sa != null)
        {
            sa.interactable = val;
        }
    }

    public static void MoveTo<T>(this List<T> list, T item, int idx)
    {
        // An index at or beyond Count is ignored. Because the item is removed before being
        // inserted, idx refers to the shortened list: in [a,b,c], MoveTo(a, 2) gives [b,c,a].
        if (idx >= list.Count)
            return;
        // An item that is not in the list is still inserted at idx, which grows the list by one.
        list.Remove(item);
        list.Insert(idx, item);
    }

    public static T TryAddComponent<T>(this GameObject go) where T : Component
    {
        // This is a get-or-add, so repeated calls never stack duplicate components of type T.
        T res = go.GetComponent(typeof(T)) as T;
        if (res != null)
            return res;
        return go.AddComponent(typeof(T)) as T;
    }

    public static void TryRemoveComponent<T>(this GameObject go) where T : Component
    {
        T res = go.GetComponent(typeof(T)) as T;
        // Object.Destroy is deferred until the end of the current frame, so GetComponent may still
        // return the component later in the same frame.
        if (res != null)
            UnityEngine.Object.Destroy(res);
    }

    public static void TryEnableCollider<T>(this GameObject go, bool en = true) where T : Collider
    {
        T res = go.GetComponent(typeof(T)) as T;
        if (res != null)
            res.enabled = en;
    }

    public static void TryEnableRenderer<T>(this GameObject go, bool en = true) where T : Renderer
    {
        T res = go.GetComponent(typeof(T)) as T;
        if (res != null)
            res.enabled = en;
    }

    public static T[] SubArray<T>(this T[] data, int index, int length)
    {
        T[] result = new T[length];
        // Array.Copy throws when index + length runs past data.Length. For example,
        // SubArray([a,b,c,d], 1, 2) gives [b,c].
        Array.Copy(data, index, result, 0, length);
        return result;
    }

    public static CatalogType GetPOPObjectType(this GameObject go)
    {

        if (go == null)
            return CatalogType.None;

        Reference22D ref22 = go.GetComponent<Reference22D>();
        if (ref22 == null)
            return CatalogType.None;
        // A wall reference takes priority over object2D, and the plan object's tag decides the
        // catalog type. An untagged object, or a missing link, gives None.
        GameObject obj2d = ref22.wall != null ? ref22.wall : ref22.object2D;
        if (obj2d == null)
            return CatalogType.None;
        if (obj2d.CompareTag("UFDoor"))
            return CatalogType.Doors;
        if (obj2d.CompareTag("UFWindow"))
            return CatalogType.Windows;
        if (obj2d.CompareTag("furniture"))
            return CatalogType.Furniture;
        if (obj2d.CompareTag("UFWall"))
            return CatalogType.Walls;
        return CatalogType.None;
    }

    public static ShowHintClickMe POPGetSHCFor(this GameObject go)
    {
        // The search walks up from the object itself through its parents and stops at the first
        // ShowHintClickMe. It expects a non-null go.
        ShowHintClickMe shc = go.GetComponent<ShowHintClickMe>();
        if (shc != null)
            return shc;
        if (go.transform.parent != null)
            return POPGetSHCFor(go.transform.parent.gameObject);
        return null;
    }

    public static void SetLayer(this GameObject go, int layer)
    {
        if (go == null)
            return;
        // Objects already on the "SnapPoint" layer keep it, but their children are still visited
        // and changed.
        if (go.layer != LayerMask.NameToLayer("SnapPoint"))
            go.layer = layer;
        if (go.transform.childCount > 0)
        {
            for (int i = 0; i < go.transform.childCount; i++)
            {
                go.transform.GetChild(i).gameObject.SetLayer(layer);
            }
        }
    }

    public static bool IsLOD(this GameObject go)
    {
        if (go == null)
            return false;
        return IsNameLOD(go.name);
    }

    public static bool IsNameLOD(string name)
    {
        // Only the exact names LOD0, LOD1 and LOD2 count, so "LOD3" and "lod0" do not.
        return name.Equals("LOD0") || name.Equals("LOD1") || name.Equals("LOD2");
    }

    public static GameObject GetLOD(this GameObject go, int lod)
    {
        if (go == null)
            return null;

        for (int i = 0; i < go.transform.childCount; i++)
        {
            Transform tr = go.transform.GetChild(i);

            if (tr == null)
                continue;

            // Only direct children are checked, by the exact name "LOD" + lod. This means
            // GetLOD(3) can find a "LOD3" child even though IsNameLOD rejects that name.
            if (tr.name.Equals(string.Format("LOD{0}", lod)))
            {
                return tr.gameObject;
            }
        }
        return null;
    }

    public static int GetPOPObjectID(this GameObject go)
    {
        POPObject pObj = GetPOPObject(go);

        // Zero is the result when no POPObject can be resolved.
        if (pObj != null)
            return pObj.id;

        return 0;
    }

    /// <summary>
    /// Resolution tries each fallback in turn and stops at the first hit: a POPObject on the object
    /// or an ancestor; then one on the direct parent; then one on the forGO of an ancestor
    /// ShowHintClickMe; then Reference22D's pobj; and last the POPObject on its wall or object2D.
    /// </summary>
    public static POPObject GetPOPObject(this GameObject go)
    {
        if (go == null)
            return null;
        POPObject pObj = go.GetComponentInParent<POPObject>();
        if (pObj != null)
            return pObj;
        if (go.transform.parent != null)
        {
            pObj = go.transform.parent.gameObject.GetComponent<POPObject>();
            if (pObj != null)
                return pObj;
        }
        // From here on go may point to the ShowHintClickMe target, so the remaining lookups run on
        // that target and not on the original object.
        ShowHintClickMe shc = go.GetComponentInParent<ShowHintClickMe>();
        if (shc != null && shc.forGO != null)
            go = shc.forGO;
        pObj = go.GetComponent<POPObject>();
        if (pObj != null)
            return pObj;
        Reference22D ref22 = go.GetComponent<Reference22D>();

        // With no Reference22D, the search restarts from the parent. This climbs until a POPObject
        // is found or the root is passed.
        if (ref22 == null)
        {
            if (go.transform.parent != null)
                return go.transform.parent.gameObject.GetPOPObject();
            return null;
        }
        if (ref22.pobj != null)
        {
            return ref22.pobj;
        }
        GameObject obj2d = ref22.wall != null ? ref22.wall : ref22.object2D;
        if (obj2d == null)
            return null;
        pObj = obj2d.GetComponent<POPObject>();
        if (pObj == null)
            return null;
        return pObj;
    }

    public static POPObjectPart GetPOPObjectPart(this GameObject go)
    {
        if (go == null)
            return null;
        // The search goes down, not up, and includes inactive children. It returns the first
        // POPObjectPart in depth-first order.
        return go.GetComponentInChildren<POPObjectPart>(true);
    }
    public static MaterialSetter GetMaterialSetter(this GameObject go)
    {
        // The MaterialSetter is taken only from the forGO of the nearest ShowHintClickMe at or
        // above go. A setter sitting directly on go is not considered.
        ShowHintClickMe shc = GetShowHintClickMyRecursive(go);
        if (shc != null && shc.forGO != null)
            return shc.forGO.GetComponent<MaterialSetter>();
        return null;
    }
    static ShowHintClickMe GetShowHintClickMyRecursive(GameObject go)
    {
        if (go == null)
            return null;
        ShowHintClickMe shc = go.GetComponent<ShowHintClickMe>();
        if (shc != null)
            return shc;

        if (go.transform.parent != null)
            return GetShowHintClickMyRecursive(go.transform.parent.gameObject);
        return null;
    }

    public static int GetPOPObjectRoomId(this GameObject go)
    {
        POPObject pObj = GetPOPObject(go);
        // This reads the cached myRoom without calling UpdateMyRoom, unlike GetRoom, so an object
        // whose room was never computed reports 0.
        if (pObj != null && pObj.myRoom != null)
            return pObj.myRoom.id;
        return 0;
    }

    public static void SetupMatConfigFromLot(this GameObject go, SetterInfo sinfo)
    {
        if (go == null)
            return;
        MaterialSetter matsetter = go.GetComponent<MaterialSetter>();
        if (matsetter != null)
            matsetter.SetupMatConfigFromLot(sinfo);
    }

    public static string Rename(string name)
    {
        // Everything except ASCII letters, digits and underscore is removed. For example, "Wall
        // #2-a" becomes "Wall2a".
        Regex rgx = new Regex("[^a-zA-Z0-9_]");
        return rgx.Replace(name, "");
    }

    public static string Rename(string name, string suf)
    {
        // Example: Rename("Wall #2", "a") gives "Wall2_a".
        return string.Format("{0}_{1}", Rename(name), suf);
    }

    public static string AddLotIDToName(POPObject pobj, string _name)
    {
        // The presence of "LOTID_" marks a name as already tagged, which makes repeated calls
        // idempotent. A null pobj leaves the name unchanged.
        if (_name.Contains("LOTID_") || pobj == null)
            return _name;
        // Example: id 5, lot id "abc" and name "Chair" give "ID_5_LOTID_abc_Chair". A missing lot
        // writes "NULL" in place of the lot id.
        return string.Format("ID_{0}_LOTID_{1}_{2}", pobj.id, pobj.lot != null ? pobj.lot.id : "NULL", _name);
    }

    /// <summary>
    /// A fixed en-US culture makes ToFloat read "." as the decimal separator whatever the device
    /// culture is.
    /// </summary>
    private static readonly System.Globalization.CultureInfo usCulture = new System.Globalization.CultureInfo("en-US", false);

    public static Vector2 HashToVector2(Hashtable hash, Vector2 def)
    {
        if (hash == null)
            return def;
        // The value is built as a Vector3 and converted implicitly to Vector2, which drops the
        // zero z. Each missing axis falls back to the matching component of def.
        return new Vector3(hash.TryGetFloat("x", def.x), hash.TryGetFloat("y", def.y));
    }

    public static Vector3 HashToVector3(Hashtable hash)
    {
        if (hash == null)
            return Vector3.zero;
        return new Vector3(hash.TryGetFloat("x", 0f), hash.TryGetFloat("y", 0f), hash.TryGetFloat("z", 0f));
    }

    public static float ToFloat(this string val, float def = 0f)
    {
        double res;
        // NumberStyles.Float allows a sign, an exponent and surrounding whitespace, but not group
        // separators. So "1.5e2" gives 150, while "1,5" fails and returns def.
        if (double.TryParse(val, System.Globalization.NumberStyles.Float, usCulture, out res))
            return (float)res;
        return def;
    }

    public static bool ToBool(this string val, bool def = false)
    {
        bool res;
        // bool.TryParse accepts "true" or "false" in any letter case and nothing else, so "1"
        // returns def.
        if (bool.TryParse(val, out res))
            return res;
        return def;
    }

    public static int ToInt(this string val, int def = 0)
    {
        int res;
        if (int.TryParse(val, out res))
            return res;
        return def;
    }

    public static long ToLong(this string val, long def)
    {
        long res;
        if (long.TryParse(val, out res))
            return res;
        return def;
    }

    public static float TryCastToFloat(this object obj, float defaultValue)
    {
        // Only a boxed double or a boxed float converts, and every other type, int included,
        // returns defaultValue. obj must not be null, because GetType is called on it.
        if (obj.GetType() == typeof(double))
            return (float)((double)(obj));
        if (obj.GetType() == typeof(float))
            return ((float)(obj));
        return defaultValue;
    }

    public static void GetLotIds(this Hashtable hash, ref List<string> ids)
    {
        hash.GetValuesByTargetKey("lotId", ref ids);
    }

    public static void GetValuesByTargetKey(this Hashtable hash, string targetKey, ref List<string> ids)
    {
        GetValuesByTargetKey(targetKey, hash, "", ref ids);
    }

    /// <summary>
    /// The walk is recursive over nested Hashtables and ArrayLists. Array elements are passed down
    /// with an empty key, so only scalar values stored directly under targetKey are collected:
    /// {"lotId":"7"} yields "7", but the elements of "lotId":[7,8] are not collected.
    /// </summary>
    private static void GetValuesByTargetKey(string targetKey, object obj, string key, ref List<string> values)
    {
        if (obj == null)
            return;
        if (values == null)
            values = new List<string>();

        if (obj is Hashtable)
        {
            foreach (var k in (obj as Hashtable).Keys)
            {
                // Hashtable keys are cast to String here, so a non-string key throws
                // InvalidCastException.
                GetValuesByTargetKey(targetKey, (obj as Hashtable)[k], (String)k, ref values);
            }
        }
        else
            if (obj is ArrayList)
        {
            ArrayList al = obj as ArrayList;
            for (int i = 0; i < al.Count; i++)
            {
                GetValuesByTargetKey(targetKey, al[i], "", ref values);
            }
        }
        else
        if (key.Equals(targetKey))
            values.AddIfNotContains(obj.ToString());
    }

    public static float TryGetFloat(this Hashtable hash, object key, float defaultValue = 0f)
    {
        if (hash != null && hash.ContainsKey(key))
        {
            object value = hash[key];
            if (value == null)
                return defaultValue;
            // Conversion runs in three stages: a boxed float is returned as it is; any
            // IConvertible is converted with the invariant culture; and if that throws, the text
            // form is parsed with en-US rules, falling back to defaultValue.
            var valueAsFloat = value as float?;
            if (valueAsFloat != null)
                return (float)valueAsFloat;
            var convertible = value as IConvertible;
            if (convertible != null)
            {
                try
                {
                    return convertible.ToSingle(System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    // Strings such as "abc" make ToSingle throw a FormatException. They end up
                    // here and return defaultValue, because ToFloat also fails on them.
                    return value.ToString().ToFloat(defaultValue);
                }
            }
            return value.ToString().ToFloat(defaultValue);
        }

        return defaultValue;
    }

    public static int TryGetInt(this Hashtable hash, object key, int defaultValue = 0)
    {
        if (hash != null && hash.ContainsKey(key) && hash[key] != null)
        {
            object value = hash[key];
            var valueAsInt = value as int?;
            if (valueAsInt != null)
                return (int)valueAsInt;
            var convertible = value as IConvertible;
            if (convertible != null)
            {
                try
                {
                    // Converting a double to Int32 rounds to the nearest integer, with ties going
                    // to the even value: 2.7 gives 3 and 2.5 gives 2. A string such as "2.7"
                    // throws here and then fails ToInt as well, so it yields defaultValue.
                    return convertible.ToInt32(System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return value.ToString().ToInt(defaultValue);
                }
            }
            else
                return value.ToString().ToInt(defaultValue);
        }
        return defaultValue;
    }

    public static long TryGetLong(this Hashtable hash, object key, long defaultValue = 0)
    {
        if (hash != null && hash.ContainsKey(key) && hash[key] != null)
        {
            // The value goes through its text form with current-culture long parsing. A stored 3.0
            // prints as "3" and parses, while 3.5 returns defaultValue.
            return hash[key].ToString().ToLong(defaultValue);
        }
        return defaultValue;
    }

    public static bool TryGetBool(this Hashtable hash, object key, bool defaultValue = false)
    {
        if (hash != null && hash.ContainsKey(key) && hash[key] != null)
        {
            bool res = false;
            // A stored bool prints as "True" or "False" and parses back. A numeric 1 prints as "1"
            // and falls back to defaultValue.
            if (Boolean.TryParse(hash[key].ToString(), out res))
                return res;
        }
        return defaultValue;
    }

    public static string TryGetString(this Hashtable hash, object key, string defaultValue = null)
    {
        // A null default is replaced with an empty string, so ToString always has a non-null
        // object to work on.
        if (defaultValue == null)
            defaultValue = string.Empty;
        return hash.TryGetValue(key, defaultValue).ToString();
    }

    public static Enum TryGetEnum(this Hashtable hash, object key, Enum defaultValue)
    {
        string value = hash.TryGetString(key, defaultValue.ToString());
        try
        {
            // The parse is case-sensitive and also accepts numeric strings. A missing key parses
            // the default's own name back, and unknown text returns defaultValue through the
            // catch.
            return Enum.Parse(defaultValue.GetType(), value) as Enum;
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }

    public static Vector2 TryGetVector2(this Hashtable hash, object key, Vector2 defaultValue)
    {
        // The value must be a nested Hashtable, such as the one TrySetVector2 writes. Any other
        // type returns defaultValue as a whole.
        Hashtable ht = hash.TryGetHash(key);
        if (ht == null)
            return defaultValue;
        return new Vector2(ht.TryGetFloat("x", defaultValue.x), ht.TryGetFloat("y", defaultValue.y));
    }

    public static Vector3 TryGetVector3(this Hashtable hash, object key, Vector3 defaultValue)
    {
        Hashtable ht = hash.TryGetHash(key);
        if (ht == null)
            return defaultValue;
        return new Vector3(ht.TryGetFloat("x", defaultValue.x), ht.TryGetFloat("y", defaultValue.y), ht.TryGetFloat("z", defaultValue.z));
    }

    public static Color TryGetColor(this Hashtable hash, object key, Color defaultValue)
    {
        Hashtable ht = hash.TryGetHash(key);
        if (ht == null)
            return defaultValue;
        return new Color(ht.TryGetFloat("r", defaultValue.r), ht.TryGetFloat("g", defaultValue.g), ht.TryGetFloat("b", defaultValue.b), ht.TryGetFloat("a", defaultValue.a));
    }

    public static Color TryGetColorOrTemp(this Hashtable hash, object key, Color defaultValue)
    {
        // A missing key keeps the default. A nested Hashtable is read as r, g, b, a, and any other
        // value is read as an integer passed to ColorHelper.RGBFromTemp.
        if (hash == null || !hash.ContainsKey(key))
            return defaultValue;
        Hashtable ht = hash.TryGetHash(key);
        if (ht == null)
        {
            // The integer fallback used when the value cannot be read is
            // ColorHelper.TempFromRGB(defaultValue, 2700).
            return ColorHelper.RGBFromTemp(hash.TryGetInt(key, ColorHelper.TempFromRGB(defaultValue, 2700)), defaultValue);
        }
        return new Color(ht.TryGetFloat("r", defaultValue.r), ht.TryGetFloat("g", defaultValue.g), ht.TryGetFloat("b", defaultValue.b), ht.TryGetFloat("a", defaultValue.a));
    }

    public static ArrayList TryGetArray(this Hashtable hash, object key)
    {
        // The `as` cast turns a value of the wrong type into null, just as a missing key does.
        return hash.TryGetValue(key, null) as ArrayList;
    }

    public static Hashtable TryGetHash(this Hashtable hash, object key)
    {
        return hash.TryGetValue(key, null) as Hashtable;
    }

    public static object TryGetValue(this Hashtable hash, object key, object defaultValue = null)
    {
        if (hash != null && hash.ContainsKey(key))
        {
            // A key that is present but holds null is treated the same as a missing key and gives
            // defaultValue.
            if (hash[key] == null)
                return defaultValue;
            return hash[key];
        }
        return defaultValue;
    }

    public static object TryGetValue(this string jsonString, object key, object defaultValue = null)
    {
        // The JSON text is decoded again on every call. Unlike the Hashtable overload, a key that
        // is present with a null value returns null here, not defaultValue.
        Hashtable hash = JSON.JsonDecodeH(jsonString);
        if (hash != null && hash.ContainsKey(key))
        {
            return hash[key];
        }
        return defaultValue;
    }

    public static void TrySetValue(this Hashtable hash, object key, object value)
    {
        if (hash == null)
            return;
        // A null hash is ignored. Otherwise the value overwrites an existing key or is added as a
        // new one.
        if (hash.ContainsKey(key))
            hash[key] = value;
        else
            hash.Add(key, value);
    }

    public static void TrySetVector2(this Hashtable hash, object key, Vector2 value)
    {
        // The vector is stored as a nested Hashtable of boxed floats. TryGetVector2 reads that
        // form back through TryGetFloat's direct float path.
        Hashtable res = new Hashtable();
        res.Add("x", value.x);
        res.Add("y", value.y);
        hash.TrySetValue(key, res);
    }

    public static void TrySetVector3(this Hashtable hash, object key, Vector3 value)
    {
        Hashtable res = new Hashtable();
        res.Add("x", value.x);
        res.Add("y", value.y);
        res.Add("z", value.z);
        hash.TrySetValue(key, res);
    }
    public static void TrySetColor(this Hashtable hash, object key, Color value)
    {
        Hashtable res = new Hashtable();
        res.Add("r", value.r);
        res.Add("g", value.g);
        res.Add("b", value.b);
        res.Add("a", value.a);
        hash.TrySetValue(key, res);
    }

    public static T TryGetValueByKey<T, K>(this Dictionary<K, T> dict, K key, T defaultValue)
    {
        // dict must not be null. A missing key returns defaultValue without adding it to the
        // dictionary.
        if (dict.ContainsKey(key))
            return dict[key];
        return defaultValue;
    }

    public static bool HasComponent<T>(this GameObject go)
    {
        return go.GetComponent(typeof(T)) != null;
    }

    public static bool IntesectLine(this Bounds b, Vector3 p1, Vector3 p2)
    {
        float dist = 0;
        // A ray is cast from p1 toward p2, and the segment counts as intersecting only if the
        // entry distance is no more than the p1–p2 length.
        if (b.IntersectRay(new Ray(p1, (p2 - p1).normalized), out dist))
        {
            return dist <= (p1 - p2).magnitude;
        }
        return false;
    }

    public static string Declension(int number, string[] titles)
    {
        // The form is chosen from the last two digits. Values from 5 to 19 take titles[2];
        // otherwise the last digit selects through cases. For example, 1 and 21 give titles[0], 3
        // gives titles[1], and 11 and 25 give titles[2]. titles needs at least three entries.
        number = Mathf.Abs(number);
        int[] cases = new int[6] { 2, 0, 1, 1, 1, 2 };
        return titles[(((number % 100) > 4 && (number % 100) < 20) ? 2 : cases[Mathf.Min(number % 10, 5)])];
    }

    public static void CopyOne(string from, string to)
    {
        // An empty or null source is skipped without any action.
        if (!string.IsNullOrEmpty(from))
        {
            try
            {
                using (System.Net.WebClient client = new System.Net.WebClient())
                {
                    client.DownloadFile(from, to);
                }
            }
            catch (System.Net.WebException webExcp)
            {
                // Only WebException is caught and logged. Any other exception from DownloadFile
                // reaches the caller.
                Debug.Log(webExcp.ToString());
            }

        }
    }

    public static Room GetRoomAtPoint(Vector3 point)
    {
        // The ray starts at height 1 and goes straight down for up to 1000 units, and it hits only
        // colliders on the "floor" layer. A floor surface above y = 1 is therefore missed.
        point.y = 1;
        RaycastHit hit;
        if (Physics.Raycast(new Ray(point, -Vector3.up), out hit, 1000, 1 << LayerMask.NameToLayer("floor")))
        {
            // The hit collider is resolved through GetPOPObject, and null is returned unless that
            // object is a Room.
            Room floor = hit.collider.gameObject.GetPOPObject() as Room;
            if (floor != null)
            {
                return floor;
            }
        }
        return null;
    }

    /// <summary>
    /// The result is a key built from shader name, _Angle, main texture name, offset and scale, and
    /// colour, so materials that look the same produce equal strings. For example, a colour of (1,
    /// 0.5, 0, 1) appends "C1.000,0.500,0.000,1.000".
    /// </summary>
    public static string PopGUID(this Material mat)
    {
        if (mat == null)
            return "null";
        StringBuilder sb = new StringBuilder();
        if (mat.shader != null)
        {
            sb.AppendFormat("Sh{0}", mat.shader.name);
        }
        if (mat.HasProperty("_Angle"))
        {
            sb.AppendFormat("A{0}", mat.GetFloat("_Angle").ToString("f2"));
        }
        if (mat.HasProperty("_MainTex") && mat.mainTexture != null)
        {
            sb.AppendFormat("T{0}", mat.mainTexture.name);
            sb.AppendFormat("O{0}", mat.mainTextureOffset.ToString("f2"));
            sb.AppendFormat("S{0}", MaterialsManager.GetMaterialScale(mat, "_MainTex").ToString("f2"));
        }
        if (mat.HasProperty("_Color"))
        {
            sb.AppendFormat("C{0},{1},{2},{3}", mat.color.r.ToString("f3"), mat.color.g.ToString("f3"), mat.color.b.ToString("f3"), mat.color.a.ToString("f3"));
        }
        return sb.ToString();
    }

    /// <summary>
    /// This mirrors the Material overload field for field, so a MaterialContainer and a Material
    /// with the same settings produce the same key.
    /// </summary>
    public static string PopGUID(this MaterialContainer mat)
    {
        if (mat == null)
            return "null";
        StringBuilder sb = new StringBuilder();
        if (mat.shader != null)
        {
            sb.AppendFormat("Sh{0}", mat.shader.name);
        }
        if (mat.HasProperty("_Angle"))
        {
            sb.AppendFormat("A{0}", mat.GetFloat("_Angle").ToString("f2"));
        }
        if (mat.HasProperty("_MainTex") && mat.mainTexture != null)
        {
            sb.AppendFormat("T{0}", mat.mainTexture.name);
            sb.AppendFormat("O{0}", mat.mainTextureOffset.ToString("f2"));
            sb.AppendFormat("S{0}", MaterialsManager.GetMaterialScale(mat, "_MainTex").ToString("f2"));
        }
        if (mat.HasProperty("_Color"))
        {
            sb.AppendFormat("C{0},{1},{2},{3}", mat.color.r.ToString("f3"), mat.color.g.ToString("f3"), mat.color.b.ToString("f3"), mat.color.a.ToString("f3"));
        }
        return sb.ToString();
    }

    public static void InvokeParams(this MonoBehaviour obj, string method, params object[] parameters)
    {
        // Public and non-public instance methods are looked up by name, and a missing method is
        // silently skipped. The arguments must match the method's parameters, or Invoke throws.
        var method_ = obj.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        if (method_ != null)
            method_.Invoke(obj, parameters);
    }

    public static string toTime(this float tm, string m_s = ":", string s_ms = ".")
    {
        // The whole seconds are split into minutes and remaining seconds, and the fraction becomes
        // milliseconds. For example, 125.5 gives 2 minutes, 5 seconds and 500 ms, which formats as
        // "02:05.500".
        int time_sec = (int)Mathf.Floor(tm);
        int ms = (int)((tm - time_sec) * 1000);
        int time_me = (int)Mathf.Floor(time_sec * 0.016666666666666666f);
        time_sec -= time_me * 60;
        return string.Format("{0:00}{1}{2:00}{3}{4:000}", time_me, m_s, time_sec, s_ms, ms);
    }

    public static void DeactivateRecursively(this GameObject go, bool active)
    {
        // Active state is set top-down over the whole subtree.
        go.SetActive(active);
        foreach (Transform child in go.transform)
        {
            child.gameObject.SetActive(active);
            DeactivateRecursively(child.gameObject, active);
        }
    }

    public static GameObject GetObjectWithTag(this GameObject go, string tag)
    {
        if (go == null)
            return null;
        // The search is depth-first and visits each object before its children. The first object
        // whose tag equals the argument is returned.
        if (go.tag.Equals(tag))
            return go;
        foreach (Transform t in go.transform)
        {
            if (t == null)
                continue;
            GameObject res = GetObjectWithTag(t.gameObject, tag);
            if (res != null)
                return res;
        }
        return null;
    }

    public static GameObject GetObjectByName(this GameObject go, string name)
    {
        // Matching is by substring, not equality, so "Door" also matches "FrontDoor".
        if (go.name.Contains(name))
            return go;
        foreach (Transform t in go.transform)
        {
            GameObject res = GetObjectByName(t.gameObject, name);
            if (res != null)
                return res;
        }
        return null;
    }

    /// <summary>
    /// The object itself is never checked. Only ancestors are compared, by exact name, nearest
    /// first.
    /// </summary>
    public static GameObject GetParentByName(this GameObject go, string name)
    {
        if (go.transform.parent == null)
            return null;
        if (go.transform.parent.name.Equals(name))
            return go.transform.parent.gameObject;
        return GetParentByName(go.transform.parent.gameObject, name);
    }

    public static List<GameObject> GetObjectsByName(this GameObject go, string name)
    {
        List<GameObject> res = new List<GameObject>();
        CollectObjectByName(go, name, ref res);
        return res;
    }

    public static void CollectObjectByName(this GameObject go, string name, ref List<GameObject> objs)
    {
        // An object matches when its name equals name, or when it contains name followed by "_".
        // With "Door", the names "Door", "Door_1" and "Old_Door_L" match, but "Doorway" does not.
        if (go.name.Equals(name) || go.name.Contains(name + "_"))
        {
            if (objs == null)
                objs = new List<GameObject>();
            objs.Add(go);
        }
        foreach (Transform t in go.transform)
        {
            CollectObjectByName(t.gameObject, name, ref objs);
        }
    }

    public static GameObject GetObjectByContainsName(this GameObject go, string name)
    {
        if (go.name.Contains(name))
            return go;
        foreach (Transform t in go.transform)
        {
            GameObject res = GetObjectByContainsName(t.gameObject, name);
            if (res != null)
                return res;
        }
        return null;
    }

    public static List<GameObject> GetObjectsByContainsName(this GameObject go, string name)
    {
        List<GameObject> res = new List<GameObject>();
        CollectObjectByContainsName(go, name, ref res);
        return res;
    }

    public static void CollectObjectByContainsName(this GameObject go, string name, ref List<GameObject> objs)
    {
        if (go == null)
            return;
        if (go.name.Contains(name))
        {
            if (objs == null)
                objs = new List<GameObject>();
            objs.Add(go);
        }
        foreach (Transform t in go.transform)
        {
            CollectObjectByContainsName(t.gameObject, name, ref objs);
        }
    }

    public static void CollectObjectByForPOPObject(this GameObject go, string meshId, ref List<GameObject> objs)
    {
        if (go == null)
            return;
        // GetComponentsInChildren is called without includeInactive, so meshes on inactive objects
        // are not collected.
        MeshFilter[] mfs = go.GetComponentsInChildren<MeshFilter>();
        for (int i = 0; i < mfs.Length; i++)
        {
            if (mfs[i] == null || mfs[i].sharedMesh == null || mfs[i].gameObject.IsLOD())
                continue;
            // The mesh name is lowercased before the substring test, so meshId has to be given in
            // lowercase to match.
            if (mfs[i].sharedMesh.name.ToLower().Contains(meshId))
            {
                if (objs == null)
                    objs = new List<GameObject>();
                objs.Add(mfs[i].gameObject);
            }
        }
    }

    /// <summary>
    /// This overload applies the same filter to a model's data records, skipping LOD-named entries
    /// and records with mesh id 0.
    /// </summary>
    public static void CollectObjectByForPOPObject(this ModelsEngine.Model model, string meshId, ref List<GameObjectData> objs)
    {
        if (model == null || model.Data.meshes == null)
            return;
        for (int i = 0; i < model.Data.gameObjects.Length; i++)
        {
            GameObjectData go = model.Data.gameObjects[i];
            if (IsNameLOD(go.name) || go.meshId == 0)
                continue;
            MeshData md = model.Data.GetMeshDataById(go.meshId);
            // An id of 0 from GetMeshDataById is treated as "mesh not found", and the record is
            // skipped.
            if (md.id == 0)
                continue;
            if (md.name.ToLower().Contains(meshId))
            {
                if (objs == null)
                    objs = new List<GameObjectData>();
                objs.Add(go);
            }
        }
    }

    public static void ApplyToAllHierarchy(this GameObject go, Action<GameObject> action)
    {
        // The action runs on each object before its children, covering the whole subtree
        // depth-first.
        action(go);
        if (go.transform.childCount > 0)
        {
            for (int i = 0; i < go.transform.childCount; i++)
            {
                go.transform.GetChild(i).gameObject.ApplyToAllHierarchy(action);
            }
        }
    }

    public static float Sgn(float val)
    {
        // NaN fails both comparisons, so it returns 0, the same as zero does.
        float res = 0;
        if (val > 0)
            res = 1;
        if (val < 0)
            res = -1;
        return res;
    }

    public static float GetPixelGray(int x, int y, Color[] colorList, int tWidth)
    {
        // The colours are laid out row-major, as GetPixels returns them, so the index is x +
        // width·y. The result is the grayscale value scaled to the 0–255 range.
        return colorList[x + tWidth * y].grayscale * 255;
    }
    /// <summary>
    /// Builds a normal-style map from brightness slopes. For each pixel, the 3×3 neighbourhood is
    /// weighted, with diagonals at 1/√2, into left, right, up and down averages. The horizontal
    /// difference goes to red, the vertical difference to green, blue is fixed at full, and alpha
    /// is 0.5.
    /// </summary>
    public static Texture2D CreateDOT3(Texture2D pixmap, float contrast, float treshold)
    {
        if (pixmap == null)
            return null;
        Texture2D dotxMap = new Texture2D(pixmap.width, pixmap.height, TextureFormat.ARGB32, false);
        Color[] colors = pixmap.GetPixels();
        Color[] dcolors = new Color[colors.Length];
        for (int i = 0; i < pixmap.width; i++)
        {
            for (int j = 0; j < pixmap.height; j++)
            {
                // A value of -1 marks "outside the image". Gray values are never negative, so the
                // marker cannot clash with a real sample.
                float p00 = -1;
                float p10 = -1;
                float p20 = -1;
                float p01 = -1;
                float p11 = -1;
                float p21 = -1;
                float p02 = -1;
                float p12 = -1;
                float p22 = -1;

                if (i > 0 && j > 0)
                {
                    p00 = GetPixelGray(i - 1, j - 1, colors, pixmap.width);
                    // A positive threshold turns each sample into 0 or 255 before the slopes are
                    // taken. A threshold of zero or less keeps the raw gray values.
                    if (treshold > 0) { if (p00 > treshold) p00 = 255; else p00 = 0; }
                }
                if (j > 0)
                {
                    p10 = GetPixelGray(i, j - 1, colors, pixmap.width);
                    if (treshold > 0) { if (p10 > treshold) p10 = 255; else p10 = 0; }
                }
                if (i < (pixmap.width - 1) && j > 0)
                {
                    p20 = GetPixelGray(i + 1, j - 1, colors, pixmap.width);
                    if (treshold > 0) { if (p20 > treshold) p20 = 255; else p20 = 0; }
                }
                if (i > 0)
                {
                    p01 = GetPixelGray(i - 1, j, colors, pixmap.width);
                    if (treshold > 0) { if (p01 > treshold) p01 = 255; else p01 = 0; }
                }
                p11 = GetPixelGray(i, j, colors, pixmap.width);
                if (treshold > 0) { if (p11 > treshold) p11 = 255; else p11 = 0; }
                if (i < (pixmap.width - 1))
                {
                    p21 = GetPixelGray(i + 1, j, colors, pixmap.width);
                    if (treshold > 0) { if (p21 > treshold) p21 = 255; else p21 = 0; }
                }
                if (i > 0 && j < (pixmap.height - 1))
                {
                    p02 = GetPixelGray(i - 1, j + 1, colors, pixmap.width);
                    if (treshold > 0) { if (p02 > treshold) p02 = 255; else p02 = 0; }
                }
                if (j < (pixmap.height - 1))
                {
                    p12 = GetPixelGray(i, j + 1, colors, pixmap.width);
                    if (treshold > 0) { if (p12 > treshold) p12 = 255; else p12 = 0; }
                }
                if (i < (pixmap.width - 1) && j < (pixmap.height - 1))
                {
                    p22 = GetPixelGray(i + 1, j + 1, colors, pixmap.width);
                    if (treshold > 0) { if (p22 > treshold) p22 = 255; else p22 = 0; }
                }
                // Edge neighbours copy the centre value, so slopes at the image border come only
                // from the neighbours that exist.
                if (p00 == -1) p00 = p11;
                if (p10 == -1) p10 = p11;
                if (p20 == -1) p20 = p11;
                if (p01 == -1) p01 = p11;
                if (p21 == -1) p21 = p11;
                if (p02 == -1) p02 = p11;
                if (p12 == -1) p12 = p11;
                if (p22 == -1) p22 = p11;

                float dx = 0;
                float dy = 1;
                float LP2 = 1.0f / Mathf.Sqrt(2.0f);
                float SUM = (1 + LP2 + LP2);
                float prLeft = (p00 * LP2 + p01 + p02 * LP2) / SUM;
                float prRight = (p20 * LP2 + p21 + p22 * LP2) / SUM;
                float prUp = (p00 * LP2 + p10 + p20 * LP2) / SUM;
                float prDown = (p02 * LP2 + p12 + p22 * LP2) / SUM;

                dx = (prLeft - prRight) / 255.0f * contrast;
                float dy1 = (prUp - prDown) / 255.0f * contrast;

                // A flat area gives dx = 0, so red becomes 128.5/255, about 0.504. contrast scales
                // the slope, and the clamp below limits steep slopes to the 0–255 range.
                float cr = dx * 128.5f + 128.5f;
                float cg = dy1 * 128.5f + 128.5f;
                float cb = dy * 255;
                if (cr < 0) cr = 0;
                if (cr > 255) cr = 255;
                if (cg < 0) cg = 0;
                if (cg > 255) cg = 255;
                if (cb < 0) cb = 0;
                if (cb > 255) cb = 255;
                Color col = new Color(cr / 255, cg / 255, cb / 255, 0.5f);
                dcolors[i + pixmap.width * j] = col;
            }
        }
        dotxMap.SetPixels(dcolors);
        dotxMap.Apply();
        return dotxMap;
    }

    /// <summary>
    /// This holds the types currently being dumped on this thread. A type found here again is
    /// printed with plain ToString, which stops endless recursion through self-referencing objects.
    /// </summary>
    [ThreadStatic]
    private static HashSet<Type> sLogTypes;

    public static string ToSLog(this object obj)
    {
        if (obj == null)
            return "object is NULL!";
        if (sLogTypes == null)
            sLogTypes = new HashSet<Type>();
        // HashSet.Add returns false when the type is already in the set, meaning this call is
        // nested inside a dump of the same type.
        if (!sLogTypes.Add(obj.GetType()))
            return obj.ToString();
        StringBuilder sb = new StringBuilder(obj.GetType().ToString());
        PropertyInfo[] propInf = obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
        for (int i = 0; i < propInf.Length; i++)
        {
            try
            {
                // Each public instance property is read through reflection. Indexed properties, or
                // getters that throw, end up in the catch block, which appends the exception text
                // in place of a value.
                object propObj = propInf[i].GetValue(obj, new object[0]);
                if (IsSimpleType(propObj))
                    sb.AppendFormat("\n\t{0} = {1}", propInf[i].Name, propObj);
                else
                {
                    sb.AppendFormat("\n{0} :=> {1}", propInf[i].Name, propObj.ToSLog());
                    if (IsArrayType(propObj))
                    {
                        var ie = propObj;
                        // Generic lists are detected by their type name and enumerated through a
                        // reflected GetEnumerator, with each element dumped on its own indexed
                        // line.
                        if (ie.GetType().ToString().Contains("Generic.List"))
                        {
                            var enumeratorMethod = propObj.GetType().GetMethod("GetEnumerator");
                            IEnumerator enumerator = null;
                            if (enumeratorMethod != null)
                            {
                                enumerator = enumeratorMethod.Invoke(propObj, new object[0]) as System.Collections.IEnumerator;
                                if (enumerator != null)
                                {
                                    int arraycount = 0;
                                    while (enumerator.MoveNext())
                                    {
                                        sb.AppendFormat("\n\t[{0}]: {1}", arraycount, enumerator.Current.ToSLog());
                                        arraycount++;
                                    }
                                }
                                else
                                    sb.Append("\nIE is NULL!");
                            }
                            else
                            {
                                sb.Append("\nMINFO is NULL!");
                            }
                        }
                        else
                            sb.Append("\nNOT LIST!");
                    }
                    else
                        sb.Append("\nNOT ARRAY!");
                }
            }
            catch (Exception ex)
            {
                sb.AppendFormat("Exeption: {0}", ex);
            }
        }
        // The type is released once its dump is done, so later top-level calls for the same type
        // print in full again.
        sLogTypes.Remove(obj.GetType());
        return sb.ToString();
    }

    public static bool IsSimpleType(object obj)
    {
        // Only exact int, string, float, long and bool count as simple. obj must be non-null,
        // because GetType is called on it.
        if (obj.GetType().Equals(typeof(int)))
            return true;
        if (obj.GetType().Equals(typeof(string)))
            return true;
        if (obj.GetType().Equals(typeof(float)))
            return true;
        if (obj.GetType().Equals(typeof(long)))
            return true;
        if (obj.GetType().Equals(typeof(bool)))
            return true;
        return false;
    }

    public static bool IsArrayType(object obj)
    {
        if (obj.GetType().Equals(typeof(Array)))
            return true;
        if (obj.GetType().ToString().Contains("Generic.List"))
            return true;
        return false;
    }

    public static Vector2 Rotate(this Vector2 v, Vector2 pivot, float angle)
    {
        // The vector is rotated about pivot by moving it to the origin, rotating there, and moving
        // it back.
        return Rotate(v - pivot, angle) + pivot;
    }

    public static Vector2 Rotate(this Vector2 v, float angle)
    {
        Vector2 r;
        // This is a standard counter-clockwise rotation, with the angle in degrees. For example,
        // (1,0) rotated by 90 gives approximately (0,1).
        r.x = v.x * Mathf.Cos(angle * Mathf.Deg2Rad) - v.y * Mathf.Sin(angle * Mathf.Deg2Rad);
        r.y = v.x * Mathf.Sin(angle * Mathf.Deg2Rad) + v.y * Mathf.Cos(angle * Mathf.Deg2Rad);
        return r;
    }

    public static Vector2 Rotate2(this Vector2 v, float aH, float aV)
    {
        Vector2 re = Rotate(v, aH);
        // After the rotation by aH, only y is recomputed using aV, and x is kept. For example,
        // (1,0) with aH 0 and aV 90 gives (1,1).
        re.y = (re.x * Mathf.Sin(aV * Mathf.Deg2Rad) + re.y * Mathf.Cos(aV * Mathf.Deg2Rad));
        return re;
    }

    public static byte[] FloatToByte(float f)
    {
        byte[] result;
        using (MemoryStream ms = new MemoryStream())
        {
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                // BinaryWriter writes a float as 4 little-endian bytes. The readers below use the
                // same byte order, so each round trip keeps the bit pattern.
                bw.Write(f);
            }
            result = ms.ToArray();
        }
        return result;
    }

    public static byte[] IntToByte(int i)
    {
        byte[] result;
        using (MemoryStream ms = new MemoryStream())
        {
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                bw.Write(i);
            }
            result = ms.ToArray();
        }
        return result;
    }

    public static int ByteToInt(byte[] buff)
    {
        int result = 0;
        using (MemoryStream ms = new MemoryStream(buff))
        {
            using (BinaryReader br = new BinaryReader(ms))
            {
                result = br.ReadInt32();
            }
        }
        return result;
    }

    public static float ByteToFloat(byte[] buff)
    {
        float result = 0;
        using (MemoryStream ms = new MemoryStream(buff))
        {
            using (BinaryReader br = new BinaryReader(ms))
            {
                result = br.ReadSingle();
            }
        }
        // Any NaN bit pattern is turned into 1f, so IntToFloat never returns NaN.
        if (float.IsNaN(result))
            result = 1f;
        return result;
    }

    public static int FloatToInt(this float f)
    {
        // This reinterprets the float's bits as an int without converting the value, so 1.0f gives
        // 1065353216, not 1.
        return ByteToInt(FloatToByte(f));
    }

    public static float IntToFloat(this int i)
    {
        return ByteToFloat(IntToByte(i));
    }
    public static float ToFloat(this int i)
    {
        // This is a bit reinterpretation, not a numeric conversion, so 1 becomes a tiny denormal
        // float, not 1.0f.
        return IntToFloat(i);
    }

    public static int ToInt(this float f)
    {
        // The float's raw bit pattern is returned, not a rounded or truncated value.
        return FloatToInt(f);
    }
}
