/*
 * Plain data classes for a project specification. An element carries an id, name, article, type,
 * brand, a numeric value, extra data and nested materials. A room groups objects and materials
 * with a name and area, and the info type holds doors, windows, rooms, outside objects, the total
 * area and a version string.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using Random = UnityEngine.Random;
using Vector3 = UnityEngine.Vector3;

public class jsSpecificationElement
{
    public string id;
    public string name;
    public string article;
    public string type;
    public string brandId;
    public float value;
    public Hashtable data;
    /// <summary>
    /// Stays null unless filled, so readers must handle a missing material list.
    /// </summary>
    public jsSpecificationElement[] materials = null;
    

    public jsSpecificationElement()
    {
    }

    /// <summary>
    /// Takes id and caption from the lot and the given value; every other field keeps its default.
    /// </summary>
    public jsSpecificationElement(Lot lot, float val)
    {
        id = lot.id;
        name = lot.caption;
        value = val;
    }
}

public class SpecificationObjects
{
    public jsSpecificationElement[] objects;
    public SpecificationObjects()
    {
    }
}

public class SpecificationMaterials
{
    public jsSpecificationElement[] materials;
    public SpecificationMaterials()
    {
    }
}
public class SpecificationRoom
{
    public jsSpecificationElement[] objects;
    public jsSpecificationElement[] materials;
    public jsSpecificationElement[] customMaterials;

    public string name;
    public float area;

    public SpecificationRoom()
    {
    }
}
public class SpecificationInfo
{
    public jsSpecificationElement[] doors;
    public jsSpecificationElement[] windows;
    public SpecificationRoom[] rooms;
    public float commonArea;
    public string version;
    public jsSpecificationElement[] outObjects;

    public SpecificationInfo()
    {
       
    }
}
