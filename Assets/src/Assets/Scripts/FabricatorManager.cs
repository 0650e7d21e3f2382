/*
 * Holds app-wide static registries of fabricators (a list) and elements (a dictionary keyed by
 * id), built from server JSON. Init is a coroutine that downloads the brands list from a link,
 * decodes it as a JSON array and registers each entry. Later calls can add a single fabricator or
 * replace one by id, and add elements in batches. The elements are then looked up by id, singly or
 * in lists. No code here clears either registry.
 */
using UnityEngine.Events;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class FabricatorManager : MonoBehaviour
{
    static Transform parent;

    void Awake()
    {
        parent = transform;
    }

    /// <summary>
    /// The list allows duplicates, because registration never checks whether an id is already
    /// present.
    /// </summary>
    static List<Fabricator> fabricators = new List<Fabricator>();
    /// <summary>
    /// fabricatorKey, Element
    /// </summary>
    static Dictionary<string, Element> elements = new Dictionary<string, Element>();

    public static List<Fabricator> Fabricators { get => fabricators; }

    public static IEnumerator Init (string brandsLink)
    {
        if(string.IsNullOrEmpty(brandsLink))
        {
            Debug.LogError("Invalid link specified.");
            yield break;
        } 
        
        ArrayList brands = null;
        // On a download error the failure callback only logs, so brands stays null and the check
        // below stops Init.
        yield return CommonAPI.GetFile(brandsLink,
            delegate (string url, string data)
            {
                brands = JSON.JsonDecodeA(data);
            },
            delegate (string er) {
                Debug.LogWarning("Get brands err: " + er);
            });

        if (brands == null || brands.Count <= 0)
        {
            Debug.LogError("Error deserialize, brands is emprty.");
            yield break;
        }

        for (int i = 0; i < brands.Count; ++i)
        {
            // An entry that is not a Hashtable becomes null and is skipped by the null check in
            // RegistryFabricator.
            RegistryFabricator(brands[i] as Hashtable);
        }
    }

    public static void RegistryFabricator(brand f)
    {
        if (f == null)
            return;

        fabricators.Add (new Fabricator(f));
    }

    public static void RegistryFabricator(Hashtable f)
    {
        if (f == null)
            return;

        fabricators.Add(new Fabricator(f));
    }

    public static void UpdateFabricator(Hashtable f)
    {
        if (fabricators == null || f == null)
            return;

        for (int i = 0; i < fabricators.Count; i++)
        {
            // Ids are compared as strings, and an entry without "id" is read as "0". Only the
            // first match is replaced, and an unknown id adds nothing.
            if (fabricators[i].id.Equals(CUtility.TryGetValue(f, "id", "0").ToString()))
            {
                fabricators[i] = new Fabricator(f);
                break;
            }
        }
    }

    public static void AddListElements(ArrayList elems)
    {
        if (elems == null)
            return;

        if(elements == null)
            elements = new Dictionary<string, Element>();

        for (int i = 0; i < elems.Count; i++)
        {
            Hashtable t = elems[i] as Hashtable;
            if (t != null)
            {
                Element e = new Element(t);
                // The first element stored for an id is kept and later duplicates are dropped,
                // unlike fabricators, which are always appended.
                if (!elements.ContainsKey(e.id))
                    elements.Add(e.id, e);
            }
        }
    }

    public static Fabricator GetFabricator (string id)
    {
        foreach (var f in fabricators)
        {
            // This is a linear search that returns the first fabricator with a matching id, or
            // null if none matches.
            if (f.id == id) {
                return f;
            }
        }
        return null;
    }

    public static List<Element> GetElementsByIds(string[] ids)
    {

        List<Element> arr = new List<Element>();
        // Order is kept, unknown ids are skipped and repeats are removed: ids a, b, a and an
        // unknown x give [A, B].
        for (int i = 0; i < ids.Length; i++)
        {
            Element e = GetElementById(ids[i]);
            if (e != null && !arr.Contains(e))
                arr.Add(e);
        }
        return arr;
    }

    public static List<Element> GetElementsByIds(List<string> ids)
    {
        List<Element> arr = new List<Element>();
        for (int i = 0; i < ids.Count; i++)
        {
            Element e = GetElementById(ids[i]);
            if (e != null && !arr.Contains(e))
                arr.Add(e);
        }
        return arr;
    }

    public static Element GetElementById(string id)
    {
        if (elements.ContainsKey(id))
            return elements[id];

        return null;
    }

    public static bool HasElement(string id)
    {
        return elements.ContainsKey(id);
    }
}

public class FabricatorMB : MonoBehaviour
{
    public Fabricator fabricator;
}
