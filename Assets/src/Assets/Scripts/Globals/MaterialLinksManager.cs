// Global class-handler. Creates link from furniture-material-type to catalogue name.
//
// Derive from: MonoBehaviour
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MatToCatalogsLink
{
    public MaterialType typeOfMaterial;
    public List<string> catalogIds;
    /// <summary>
    /// A new link defaults to FurnitureSurface with an empty, non-null id list.
    /// </summary>
    public MatToCatalogsLink()
    {
        typeOfMaterial = MaterialType.FurnitureSurface;
        catalogIds = new List<string>();
    }
}

public class MaterialLinksManager : MonoBehaviour
{
    private static MaterialLinksManager handler = null;

    public List<MatToCatalogsLink> links;

    /// <summary>
    /// The last instance to wake becomes the handler, replacing any earlier one.
    /// </summary>
    private void Awake()
    {
        handler = this;
    }

    /// <summary>
    /// Creates a host GameObject when no instance has woken yet, so static calls work without one
    /// in the scene; its link list starts empty.
    /// </summary>
    private static void CheckHandler()
    {
        if (handler == null)
        {
            GameObject instance = new GameObject("MaterialLinksManager");
            handler = instance.AddComponent<MaterialLinksManager>();
            handler.links = new List<MatToCatalogsLink>();
        }
    }

    /// <summary>
    /// Get list of catalog ids connected to material type.
    /// </summary>
    /// <returns>List of catalog ids.</returns>
    /// <param name="mType">Type of material.</param>
    public static List<string> GetCatalogsByMaterialType(MaterialType mType)
    {
        // Collects ids from every link of that type, duplicates included; gives an empty list when
        // none match.
        CheckHandler();
        List<string> res = new List<string>();
        for (int i = 0; i < handler.links.Count; i++)
            if (handler.links[i].typeOfMaterial == mType)
                res.AddRange(handler.links[i].catalogIds);
        return res;
    }

    /// <summary>
    /// Appends catalog for certain material type.
    /// </summary>
    /// <param name="catId">Catalog identifier.</param>
    /// <param name="type">Material type.</param>
    public static void AddCatalog(string catId, MaterialType type)
    {
        CheckHandler();
        // Appends to the first link of that type only; the same catalog id can be added twice.
        for (int i = 0; i < handler.links.Count; i++)
        {
            if (handler.links[i].typeOfMaterial == type)
            {
                handler.links[i].catalogIds.Add(catId);
                return;
            }
        }
        MatToCatalogsLink newLink = new MatToCatalogsLink();
        newLink.catalogIds = new List<string>();
        newLink.catalogIds.Add(catId);
        newLink.typeOfMaterial = type;
        handler.links.Add(newLink);
    }

}
