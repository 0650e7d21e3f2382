/*
 * Captures a Material's shader name and selected properties as plain data. It stores only the
 * colors, floats and main-texture scale and offset whose names it checks. It also writes the main
 * texture out as a PNG file.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

public class KSMaterial
{
    public string name = "";
    public List<KSColorProp> colorProps = new List<KSColorProp>();
    public List<KSTEextureProp> textureProps = new List<KSTEextureProp>();
    public List<KSFloatProp> floatProps = new List<KSFloatProp>();
    public string shaderName = "";
    public string fileName = string.Empty;
    public List<KSVector2Prop> scales = new List<KSVector2Prop>();
    public List<KSVector2Prop> offsets = new List<KSVector2Prop>();

    public KSCubemap cubemap;

    public KSMaterial() { }

    /// <summary>
    /// The file argument is a folder. For folder "Scenes/level" and texture "brick", the PNG goes
    /// to "Scenes/level/brick.png" and fileName ends as "brick.png".
    /// </summary>
    public KSMaterial(Material _mat, string file)
    {
        if (_mat == null) return;
        name = _mat.name;
        shaderName = _mat.shader.name;
        fileName = file;

        // Each property is stored only if the shader declares it, so the lists hold only the names
        // found on this material.
        if (_mat.HasProperty("_Color"))
            colorProps.Add(new KSColorProp("_Color", _mat.GetColor("_Color")));
        if (_mat.HasProperty("_SpecColor"))
            colorProps.Add(new KSColorProp("_SpecColor", _mat.GetColor("_SpecColor")));
        if (_mat.HasProperty("_Emission"))
            colorProps.Add(new KSColorProp("_Emission", _mat.GetColor("_Emission")));
        if (_mat.HasProperty("_ReflectColor"))
            colorProps.Add(new KSColorProp("_ReflectColor", _mat.GetColor("_ReflectColor")));

        if (_mat.HasProperty("_MainTex"))
        {
            Texture2D texture2D = _mat.GetTexture("_MainTex") as Texture2D;
            if (texture2D != null)
            {
                fileName = fileName + Path.DirectorySeparatorChar + texture2D.name + ".png";
                // An existing PNG with the same name is not overwritten. A write failure is only
                // logged, and the name is still kept.
                if (!File.Exists(fileName))
                {
                    try
                    {
                        Stream sw = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                        byte[] buffer = texture2D.EncodeToPNG();
                        sw.Write(buffer, 0, buffer.Length);
                        sw.Close();
                    }
                    catch (Exception e)
                    {
                        Debug.Log(e.ToString());
                    }
                }
                // Only the bare file name is kept, so readers must resolve it against the folder
                // themselves.
                fileName = Path.GetFileName(fileName);
                scales.Add(new KSVector2Prop("_MainTex", MaterialsManager.GetMaterialScale(_mat, "_MainTex")));
                offsets.Add(new KSVector2Prop("_MainTex", _mat.GetTextureOffset("_MainTex")));
            }
        }

        if (_mat.HasProperty("_Angle"))
            floatProps.Add(new KSFloatProp("_Angle", _mat.GetFloat("_Angle")));
        if (_mat.HasProperty("_ReflAmount"))
            floatProps.Add(new KSFloatProp("_ReflAmount", _mat.GetFloat("_ReflAmount")));
        if (_mat.HasProperty("_ReflDistort"))
            floatProps.Add(new KSFloatProp("_ReflDistort", _mat.GetFloat("_ReflDistort")));
    }

    public Material CreateMat()
    {
        return null;
    }
}
