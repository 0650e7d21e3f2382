/*
 * MeshMatConfig describes one material slot on a MeshRenderer: its ids and captions, material
 * index and type, whether it can be recoloured or only retextured, a texture url, a tiling factor
 * and the lot set on it. ExtMaterialSetterContainer keeps a list of these and on Awake adds the
 * component named MaterialSetter unless addMaterialSetter is cleared.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MeshMatConfig
{
    public string id = string.Empty;
    public string caption = string.Empty;
    public MeshRenderer mr;
    public int matIndx = 0;
    public MaterialType typeOfMat = MaterialType.FurnitureSurface;
    public bool canBeColored = true;
    public bool replaceOnlyTexture = false;
    public string url = string.Empty;
    public float koftile = 1f;
    public bool useWhenCalculatingTotalArea = true;
    public Lot setupedLot = null;
    public string subId = string.Empty;
    public string captionKey = string.Empty;
}

public class ExtMaterialSetterContainer : MonoBehaviour
{
    public bool addMaterialSetter = true;
    public List<MeshMatConfig> confs;

    private void Awake()
    {
        if (addMaterialSetter)
            gameObject.AddComponent(System.Type.GetType("MaterialSetter"));
    }
}
