/*
 * Records a GameObject's name, tag, layer and local transform, plus the file name and the material
 * of its renderer. For file "Models/chair.obj", objFile becomes "chair.obj", and the material's
 * texture PNG is written into "Models".
 */
using UnityEngine;
using System.IO;

public class KSSimpleTransform
{
    public string name = string.Empty;
    public string tag = string.Empty;
    public int layer;
    public Vector3 position = Vector3.zero;
    public Quaternion rotation = Quaternion.identity;
    public Vector3 scale = Vector3.zero;
    public KSMaterial material;
    public string objFile = string.Empty;

    public KSSimpleTransform() { }

    public KSSimpleTransform(GameObject _g, string file)
    {
        // A null GameObject leaves the defaults, including a zero scale.
        if(_g == null) return;
        name = _g.name;
        tag = _g.tag;
        layer = _g.layer;
        position = _g.transform.localPosition;
        rotation = _g.transform.localRotation;
        scale = _g.transform.localScale;
        objFile = Path.GetFileName(file);
        if (_g.GetComponent<Renderer>() != null)
        {
            material = new KSMaterial(_g.GetComponent<Renderer>().sharedMaterial, Path.GetDirectoryName(file));
        }
    }
}
