/*
 * Converts GameObjects to and from a serializable tree of KSTransform nodes. Each node holds local
 * transform values, tag, layer, an optional KSMesh and KSLight, and its children. Textures are
 * shared through a static id registry. GetIdTexture assigns ids by the MD5 of the encoded bytes,
 * and the KSXMLObject constructor copies the registered pairs into textures. CreateObjects then
 * publishes that list so GetTextureById can resolve ids while the objects are rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;

public class KSXMLSimpleObject
{
    public List<KSSimpleTransform> exportObjs = new List<KSSimpleTransform>();
}


public class KSXMLObject
{
    public List<KSTransform> exportObjs = new List<KSTransform>();
    public List<KSIntByte> textures;

    private static List<KSIntByte> texturesStatic;
    public static Dictionary<string, int> hashTextures;
    public static Dictionary<int, byte[]> hashBytes;
    private static int texId = 0;

    public KSXMLObject()
    {

    }

    /// <summary>
    /// textures receives every pair registered so far in the static registry, not only those for
    /// these objects, and stays null when nothing has been registered.
    /// </summary>
    public KSXMLObject(GameObject[] gos)
    {
        if (gos == null)
            return;
        for (int i = 0; i < gos.Length; i++)
        {
            exportObjs.Add(new KSTransform(gos[i]));
        }
        if (hashTextures != null)
        {
            textures = new List<KSIntByte>();
            foreach (int v in hashTextures.Values)
            {
                textures.Add(new KSIntByte(v, hashBytes[v]));
            }
        }
    }

    /// <summary>
    /// texturesStatic must be set before any object is created, because GetTextureById reads it
    /// during creation; if textures is null, a lookup throws.
    /// </summary>
    public List<GameObject> CreateObjects()
    {
        texturesStatic = textures;
        List<GameObject> tr = new List<GameObject>();
        for (int i = 0; i < exportObjs.Count; i++)
        {
            tr.Add(exportObjs[i].CreateObject());
        }
        return tr;
    }

    public static int GetIdTexture(Texture tex)
    {
        return GetIdTexture(TextureSaver.GetTextureBytes((Texture2D)tex));
    }

    /// <summary>
    /// Ids start at 1 and increase for each new hash: the first distinct byte array gets 1, a
    /// second gets 2, and the first bytes seen again return 1.
    /// </summary>
    public static int GetIdTexture(byte[] buff)
    {
        string hs = CEncrypt.Md5Sum(buff);
        if (hashTextures == null)
        {
            hashTextures = new Dictionary<string, int>();
            hashBytes = new Dictionary<int, byte[]>();
        }
        if (hashTextures.ContainsKey(hs))
            return hashTextures[hs];

        texId++;
        hashTextures.Add(hs, texId);
        hashBytes.Add(texId, buff);
        return texId;
    }

    public static byte[] GetTextureById(int id)
    {
        foreach (var a in texturesStatic)
        {
            if (a.id == id)
                return a.buff;
        }
        return null;
    }
}

public class KSTransform
{
    public string name = "";
    public string tag = "";
    public int layer;

    public Vector3 position = Vector3.zero;
    public Quaternion rotation = Quaternion.identity;
    public Vector3 scale = Vector3.zero;

    public KSMesh mesh = null;
    public KSLight light = null;
    public List<KSTransform> children = new List<KSTransform>();

    public KSTransform()
    {

    }

    public KSTransform(GameObject _g)
    {
        if (_g == null)
            return;
        name = _g.name;
        tag = _g.tag;
        layer = _g.layer;

        position = _g.transform.localPosition;
        rotation = _g.transform.localRotation;
        scale = _g.transform.localScale;

        Light l = _g.GetComponent<Light>();
        if (l != null)
        {
            light = new KSLight(l);
        }
        MeshFilter mf = _g.GetComponent<MeshFilter>();
        if (mf != null)
        {
            mesh = new KSMesh(mf);
        }
        // GetComponentsInChildren lists the object itself first and then its active descendants,
        // so index 0 is skipped and only direct children are recursed.
        Transform[] trs = _g.GetComponentsInChildren<Transform>();
        if (trs.Length > 1)
        {
            for (int i = 1; i < trs.Length; i++)
            {
                if (trs[i].parent == _g.transform)
                {
                    children.Add(new KSTransform(trs[i].gameObject));
                }
            }
        }
    }

    /// <summary>
    /// Children are parented while the new object still sits at the origin with identity rotation
    /// and unit scale, so their local values survive the parenting. Setting this object's transform
    /// afterwards moves the children with it.
    /// </summary>
    public GameObject CreateObject()
    {
        GameObject go = new GameObject(name);
        go.tag = tag;
        go.layer = layer;
        if (mesh != null)
            mesh.CreateMesh(go);
        for (int i = 0; i < children.Count; i++)
        {
            children[i].CreateObject().transform.parent = go.transform;
        }
        go.transform.localPosition = position;
        go.transform.localRotation = rotation;
        go.transform.localScale = scale;
        if (light != null)
            light.CreateLight(go);

        return go;
    }
}
