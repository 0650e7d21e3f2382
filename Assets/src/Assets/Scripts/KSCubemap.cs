/*
 * Saves a material's "_Cube" cubemap as raw float pixel bytes and rebuilds a Cubemap from those
 * bytes. The constructor records format and edge size and registers the bytes with KSXMLObject
 * under an id. CreateCM later fetches the bytes by that id and decodes them. The encoder and
 * decoder must agree on the layout: six faces in CubemapFace order, each pixel written as r, g, b,
 * a.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class KSCubemap
{
    public int size;
    public int id;

    public int format;
    public List<Color[]> colors = new List<Color[]>();

    public KSCubemap() { }

    public KSCubemap(Material _mat)
    {
        // A missing material, a missing property or a non-cubemap texture leaves size, format and
        // id at zero.
        if (_mat == null || !_mat.HasProperty("_Cube")) return;
        Cubemap cubemap = _mat.GetTexture("_Cube") as Cubemap;
        if (cubemap == null)
            return;
        format = (int)cubemap.format;
        size = cubemap.width;
        id = KSXMLObject.GetIdTexture(CubemapToBytes(cubemap));
    }

    public Cubemap CreateCM()
    {
        // Decoding refills the colors list, replacing any earlier contents, before the faces are
        // written into a new texture.
        colors = KSCubemapToCubemap(this);
        Cubemap cubmp = new Cubemap(size, (TextureFormat)format, false);
        for (int i = 0; i < colors.Count; i++)
        {
            // The list index is cast straight to CubemapFace, so list order must follow the enum
            // order used when encoding.
            cubmp.SetPixels(colors[i], (CubemapFace)i);
            cubmp.Apply();
        }
        return cubmp;
    }

    /// <summary>
    /// BinaryWriter writes each float as 4 bytes, so one pixel takes 16 bytes. A 64-pixel cubemap
    /// gives 4096 pixels × 16 = 65536 bytes per face, or 393216 bytes for six faces.
    /// </summary>
    public static byte[] CubemapToBytes(Cubemap cub) 
    {
         MemoryStream ms = new MemoryStream();
         BinaryWriter sw = new BinaryWriter(ms);
         for (int i = 0; i < 6; i++)
         {
             Color[] t = cub.GetPixels((CubemapFace)i);
             for (int j = 0; j < t.Length; j++)
             {
                 sw.Write(t[j].r);
                 sw.Write(t[j].g);
                 sw.Write(t[j].b);
                 sw.Write(t[j].a);
             }
         }
        byte[] buff = ms.GetBuffer();
        sw.Close();
        ms.Close();
        return buff;
    }

    public static List<Color[]> KSCubemapToCubemap(KSCubemap scCube)
    {
        List<Color[]> colors = new List<Color[]>();
        // The pixel count per face comes only from size, so size must match the stored width or
        // the reads fall out of step.
        int colorsInFace = scCube.size * scCube.size;
        MemoryStream ms = new MemoryStream(KSXMLObject.GetTextureById(scCube.id));
        BinaryReader sr = new BinaryReader(ms);
        for (int i = 0; i < 6; i++)
        {
            Color[] faces = new Color[colorsInFace];
            for (int j = 0; j < colorsInFace; j++)
            {
                faces[j] = new Color(sr.ReadSingle(), sr.ReadSingle(), sr.ReadSingle(), sr.ReadSingle());
            }
            colors.Add(faces);
        }
        sr.Close();
        ms.Close();
        return colors;
    }
}
