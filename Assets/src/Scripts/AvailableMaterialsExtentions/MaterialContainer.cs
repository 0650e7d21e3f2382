/*
 * A serializable record of material state. It keeps name, shader, render queue and five lists of
 * named floats, textures, colors, texture scales and texture offsets. Values pass between a
 * Material and the container only for the property names in the three static arrays. Each
 * direction also requires HasProperty to report the name on the source, or on both sides when
 * writing. Lists are searched linearly through the MaterialContainerStatic extensions, and a
 * missing key reads as a default value. Implicit conversions let a Material and a container stand
 * in for each other, and each conversion builds a new object.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MaterialContainer {

  /// <summary>
  /// These non-generic subclasses fix the value type of the generic pair for the serialized lists.
  /// </summary>
  [System.Serializable]
  public class ColorKeyValuePair : KeyValuePair<Color> {
    public ColorKeyValuePair(string key, Color value) : base(key, value) {
      Key = key;
      Value = value;
    }
  }

  [System.Serializable]
  public class Vector2KeyValuePair : KeyValuePair<Vector2> {
    public Vector2KeyValuePair(string key, Vector2 value) : base(key, value) {
      Key = key;
      Value = value;
    }
  }

  [System.Serializable]
  public class TextureKeyValuePair : KeyValuePair<Texture> {
    public TextureKeyValuePair(string key, Texture value) : base(key, value) {
      Key = key;
      Value = value;
    }
  }

  [System.Serializable]
  public class FloatKeyValuePair : KeyValuePair<float> {
    public FloatKeyValuePair(string key, float value) : base(key, value) {
      Key = key;
      Value = value;
    }
  }

  [System.Serializable]
  public class KeyValuePair<TValue> {
    public string Key;
    public TValue Value;
    public KeyValuePair(string key, TValue value) {
      Key = key;
      Value = value;
    }
  }

  public string name;
  public Shader shader;

  [SerializeField] List<FloatKeyValuePair> floatProperties;
  [SerializeField] List<TextureKeyValuePair> textureProperties;
  [SerializeField] List<ColorKeyValuePair> colorProperties;
  [SerializeField] List<Vector2KeyValuePair> textureScaleVectors;
  [SerializeField] List<Vector2KeyValuePair> textureOffsetVectors;

  /// <summary>
  /// The default queue, kept unless a constructor copies the queue from a shader or material.
  /// </summary>
  public int renderQueue = 2000;

  public MaterialContainer() {
    Init();
  }

  /// <summary>
  /// The render queue is taken from the shader, so a null shader cannot be passed here.
  /// </summary>
  public MaterialContainer(Shader _shader) {
    Init();
    shader = _shader;
    renderQueue = _shader.renderQueue;
  }

  /// <summary>
  /// Only the main texture gets its scale and offset copied. Other textures keep the (1,1) scale
  /// and (0,0) offset set by Init.
  /// </summary>
  public MaterialContainer(Material _mat) {
    Init();
    shader = _mat.shader;
    name = _mat.name;
    mainTextureOffset = _mat.mainTextureOffset;
    mainTextureScale = _mat.mainTextureScale;
    renderQueue = _mat.renderQueue;

    CopyPropertiesFromMaterial(_mat);
  }

  /// <summary>
  /// Textures are copied as references, so both containers point at the same Texture objects. Names
  /// not listed in the static arrays are not carried over.
  /// </summary>
  public MaterialContainer(MaterialContainer _matCont) {
    Init();
    shader = _matCont.shader;
    name = _matCont.name;
    mainTextureOffset = _matCont.mainTextureOffset;
    mainTextureScale = _matCont.mainTextureScale;
    renderQueue = _matCont.renderQueue;

    CopyPropertiesFromMaterial(_matCont);
  }


  /// <summary>
  /// These three arrays decide which properties every copy between a Material and a container
  /// handles. A name not listed here is never transferred.
  /// </summary>
  static string[] floatPropsForCopy = new string[] { "_Angle", "_ScaleX", "_ScaleY", "_Shininess", "_Gloss", "_Reflection", "_FrezPow", "_FrezFalloff", "_Metalics", "_EdgeAlpha", "_EdgeAlpha", "_ReflDistort" };
  static string[] colorPropsForCopy = new string[] { "_Color", "_SpecColor", "_ReflectColor" };
  static string[] texturesPropsForCopy = new string[] { "_MainTex", "_Cube", "_LightMap", "_BumpMap" };

  public override string ToString() {
    return string.Format("{0}, sh: {1}, color: {2}, tex: {3}", name, shader, color, mainTexture);
  }

  /// <summary>
  /// Seeds _Color as (0,0,0,0), null _MainTex and _LightMap, and _Angle 0. It also sets scale (1,1)
  /// and offset (0,0) for every listed texture. After this, HasProperty is true for all four
  /// texture names, so SetPropertiesToMaterial writes each of them, null included, whenever the
  /// material has that property.
  /// </summary>
  private void Init() {
    SetColor("_Color", new Color());
    SetTexture("_MainTex", null);
    SetTexture("_LightMap", null);
    SetFloat("_Angle", 0f);
    foreach (var propName in texturesPropsForCopy) {
      SetTextureScale(propName, Vector2.one);
      SetTextureOffset(propName, Vector2.zero);
    }
    name = "";
  }

  public Texture mainTexture {
    get { return GetTexture("_MainTex"); }
    set { SetTexture("_MainTex", value); }
  }

  public Color color {
    get { return GetColor("_Color"); }
    set { SetColor("_Color", value); }
  }

  /// <summary>
  /// Reads (0,0) when the list is null or lacks _MainTex. The setter creates the list first,
  /// because SetValue does nothing on a null list.
  /// </summary>
  public Vector2 mainTextureScale {
    get {
      if (textureScaleVectors == null)
        return new Vector2();
      return textureScaleVectors.GetValue("_MainTex");
    }
    set {
      if (textureScaleVectors == null) {
        textureScaleVectors = new List<Vector2KeyValuePair>();
      }
      textureScaleVectors.SetValue("_MainTex", value);
    }
  }
  public Vector2 mainTextureOffset {
    get {
      if (textureOffsetVectors == null)
        return new Vector2();
      return textureOffsetVectors.GetValue("_MainTex");
    }
    set {
      if (textureOffsetVectors == null) {
        textureOffsetVectors = new List<Vector2KeyValuePair>();
      }
      textureOffsetVectors.SetValue("_MainTex", value);
    }
  }


  /// <summary>
  /// Each getter returns the type's default when the list is null or the key is absent: a zero
  /// color, null, 0f or a zero vector. Each setter creates its list on first use, then updates the
  /// entry or adds one.
  /// </summary>
  public Color GetColor(string name) {
    if (colorProperties == null)
      return new Color();
    return colorProperties.GetValue(name);
  }
  public void SetColor(string name, Color value) {
    if (colorProperties == null) {
      colorProperties = new List<ColorKeyValuePair>();
    }
    colorProperties.SetValue(name, value);
  }

  public Texture GetTexture(string name) {
    if (textureProperties == null)
      return null;
    return textureProperties.GetValue(name);
  }
  public void SetTexture(string name, Texture value) {
    if (textureProperties == null) {
      textureProperties = new List<TextureKeyValuePair>();
    }
    textureProperties.SetValue(name, value);
  }


  public float GetFloat(string name) {
    if (floatProperties == null)
      return 0f;
    return floatProperties.GetValue(name);
  }
  public void SetFloat(string name, float value) {
    if (floatProperties == null) {
      floatProperties = new List<FloatKeyValuePair>();
    }
    floatProperties.SetValue(name, value);
  }

  public Vector2 GetTextureScale(string name) {
    if (textureScaleVectors == null)
      return new Vector2();
    return textureScaleVectors.GetValue(name);
  }
  public void SetTextureScale(string name, Vector2 value) {
    if (textureScaleVectors == null) {
      textureScaleVectors = new List<Vector2KeyValuePair>();
    }
    textureScaleVectors.SetValue(name, value);
  }


  public Vector2 GetTextureOffset(string name) {
    if (textureOffsetVectors == null)
      return new Vector2();
    return textureOffsetVectors.GetValue(name);
  }
  public void SetTextureOffset(string name, Vector2 value) {
    if (textureOffsetVectors == null) {
      textureOffsetVectors = new List<Vector2KeyValuePair>();
    }
    textureOffsetVectors.SetValue(name, value);
  }


  /// <summary>
  /// A name counts if it appears in any of the five lists. For example, "_MainTex" is found through
  /// the scale list even when no texture entry exists.
  /// </summary>
  public bool HasProperty(string name) {
    if (floatProperties != null && floatProperties.ContainsKey(name))
      return true;
    if (textureProperties != null && textureProperties.ContainsKey(name))
      return true;
    if (colorProperties != null && colorProperties.ContainsKey(name))
      return true;
    if (textureOffsetVectors != null && textureOffsetVectors.ContainsKey(name))
      return true;
    if (textureScaleVectors != null && textureScaleVectors.ContainsKey(name))
      return true;
    return false;
  }


  /// <summary>
  /// Copies floats, colors and textures that the material has. Per-texture scale and offset are not
  /// copied, unlike GetPropertiesFromMaterial. Names the material lacks keep their current values.
  /// </summary>
  private void CopyPropertiesFromMaterial(Material mat) {
    foreach (var propName in floatPropsForCopy) {
      if (mat.HasProperty(propName)) {
        SetFloat(propName, mat.GetFloat(propName));
      }
    }
    foreach (var propName in colorPropsForCopy) {
      if (mat.HasProperty(propName)) {
        SetColor(propName, mat.GetColor(propName));
      }
    }
    foreach (var propName in texturesPropsForCopy) {
      if (mat.HasProperty(propName)) {
        SetTexture(propName, mat.GetTexture(propName));
      }
    }
  }


  /// <summary>
  /// Works like the Material overload, but checks for existing entries through this container's
  /// HasProperty.
  /// </summary>
  private void CopyPropertiesFromMaterial(MaterialContainer matCont) {
    foreach (var propName in floatPropsForCopy) {
      if (matCont.HasProperty(propName)) {
        SetFloat(propName, matCont.GetFloat(propName));
      }
    }
    foreach (var propName in colorPropsForCopy) {
      if (matCont.HasProperty(propName)) {
        SetColor(propName, matCont.GetColor(propName));
      }
    }
    foreach (var propName in texturesPropsForCopy) {
      if (matCont.HasProperty(propName)) {
        SetTexture(propName, matCont.GetTexture(propName));
      }
    }
  }

  /// <summary>
  /// A value is written only when the shader has the property and the container has an entry for
  /// it, so anything else on the material stays as it was.
  /// </summary>
  private void SetPropertiesToMaterial(Material mat) {
    foreach (var propName in floatPropsForCopy) {
      if (mat.HasProperty(propName) && HasProperty(propName)) {
        mat.SetFloat(propName, GetFloat(propName));
      }
    }
    foreach (var propName in colorPropsForCopy) {
      if (mat.HasProperty(propName) && HasProperty(propName)) {
        mat.SetColor(propName, GetColor(propName));
      }
    }
    foreach (var propName in texturesPropsForCopy) {
      if (mat.HasProperty(propName) && HasProperty(propName)) {
        mat.SetTexture(propName, GetTexture(propName));
        mat.SetTextureScale(propName, GetTextureScale(propName));
        mat.SetTextureOffset(propName, GetTextureOffset(propName));
      }
    }
  }


  /// <summary>
  /// Unlike CopyPropertiesFromMaterial, this also reads each texture's offset and scale. Nothing is
  /// cleared first, so names the material lacks keep their old values.
  /// </summary>
  private void GetPropertiesFromMaterial(Material mat) {
    foreach (var propName in floatPropsForCopy) {
      if (mat.HasProperty(propName)) {
        SetFloat(propName, mat.GetFloat(propName));
      }
    }
    foreach (var propName in colorPropsForCopy) {
      if (mat.HasProperty(propName)) {
        SetColor(propName, mat.GetColor(propName));
      }
    }
    foreach (var propName in texturesPropsForCopy) {
      if (mat.HasProperty(propName)) {
        SetTexture(propName, mat.GetTexture(propName));
        SetTextureOffset(propName, mat.GetTextureOffset(propName));
        SetTextureScale(propName, mat.GetTextureScale(propName));
      }
    }
  }


  public Material ToMaterial() {
    Material ret = new Material(shader);
    ApplyToMaterial(ret);

    return ret;
  }

  /// <summary>
  /// The shader is set before SetPropertiesToMaterial, so the material's HasProperty checks use the
  /// new shader's properties. A null material is ignored.
  /// </summary>
  public void ApplyToMaterial(Material mat) {
    if (mat == null) 
      return;
    mat.name = name;
    mat.shader = shader;
    mat.renderQueue = renderQueue;
    SetPropertiesToMaterial(mat);
  }

  /// <summary>
  /// Updates this container in place instead of rebuilding it.
  /// </summary>
  public void FromMaterial(Material mat) {
    name = mat.name;
    shader = mat.shader;
    renderQueue = mat.renderQueue;
    GetPropertiesFromMaterial(mat);
  }

  /// <summary>
  /// Every conversion creates a new Material, so assigning a container twice gives two separate
  /// materials.
  /// </summary>
  public static implicit operator Material(MaterialContainer cont) {
    return cont.ToMaterial();
  }
  public static implicit operator MaterialContainer(Material mat) {
    return new MaterialContainer(mat);
  }
}





/// <summary>
/// Linear-search lookups over the serialized pair lists, with one set of methods for each value
/// type. Calling SetValue on a null list does nothing, and the container setters create their lists
/// first for this reason.
/// </summary>
public static class MaterialContainerStatic {

  public static bool ContainsKey(this List<MaterialContainer.ColorKeyValuePair> list, string key) {
    if (list == null) {
      return false;
    }
    for (int i = 0; i < list.Count; i++) {
      if (list[i] != null && list[i].Key.Equals(key)) {
        return true;
      }
    }
    return false;
  }
  /// <summary>
  /// The first entry with a matching key is overwritten; if none matches, a new pair is appended,
  /// so each key appears at most once.
  /// </summary>
  public static void SetValue(this List<MaterialContainer.ColorKeyValuePair> list, string key, Color value) {
    if (list == null) {
      return;
    }
    for (int i = 0; i < list.Count; i++) {
      if (list[i].Key.Equals(key) && list[i] != null) {
        list[i].Value = value;
        return;
      }
    }
    list.Add(new MaterialContainer.ColorKeyValuePair(key, value));
  }
  /// <summary>
  /// Returns the first matching value, or (0,0,0,0) when the key is absent.
  /// </summary>
  public static Color GetValue(this List<MaterialContainer.ColorKeyValuePair> list, string key) {
    if (list == null) {
      return new Color();
    }
    for (int i = 0; i < list.Count; i++) {
      if (list[i].Key.Equals(key) && list[i] != null) {
        return list[i].Value;
      }
    }
    return new Color();
  }



  public static bool ContainsKey(this List<MaterialContainer.Vector2KeyValuePair> list, string key) {
    if (list == null) {
      return false;
    }
    for (int i = 0; i < list.Count; i++) {
      if (list[i] != null && list[i].Key.Equals(key)) {
        return true;
      }
    }
    return false;
  }
  public static void SetValue(this List<MaterialContainer.Vector2KeyValuePair> list, string key, Vector2 value) {
    if (list == null) {
      return;
    }
    for (int i = 0; i < list.Count; i++) {
      if (list[i].Key.Equals(key) && list[i] != null) {
        list[i].Value = value;
        return;
      }
    }
    list.Add(new MaterialContainer.Vector2KeyValuePair(key, value));
  }
  public static Vector2 GetValue(this List<MaterialContainer.Vector2KeyValuePair> list, string key) {
    if (list == null) {
      return new Vector2();
    }
    for (int i = 0; i < list.Count; i++) {
      if (list[i].Key.Equals(key) && list[i] != null) {
        return list[i].Value;
      }
    }
    return new Vector2();
  }





  public static bool ContainsKey(this List<MaterialContainer.TextureKeyValuePair> list, string key) {
    if (list == null) {
      return false;
    }
    for (int i = 0; i < list.Count; i++) {
      if (list[i] != null && list[i].Key.Equals(key)) {
        return true;
      }
    }
    return false;
  }
  /// <summary>
  /// Removes only the first entry with the key. Texture lists are the only ones with a removal
  /// method.
  /// </summary>
  public static void RemoveByKey(this List<MaterialContainer.TextureKeyValuePair> list, string key) {
    if (list == null) {
      return;
    }
    for (int i = 0; i < list.Count; i++) {
      if (list[i] != null && list[i].Key.Equals(key)) {
        list.RemoveAt(i);
        return;
      }
    }
  }
  public static void SetValue(this List<MaterialContainer.TextureKeyValuePair> list, string key, Texture value) {
    if (list == null) {
      return;
    }
    for (int i = 0; i < list.Count; i++) {
      if (list[i].Key.Equals(key) && list[i] != null) {
        list[i].Value = value;
        return;
      }
    }
    list.Add(new MaterialContainer.TextureKeyValuePair(key, value));
  }
  public static Texture GetValue(this List<MaterialContainer.TextureKeyValuePair> list, string key) {
    if (list == null) {
      return null;
    }
    for (int i = 0; i < list.Count; i++) {
      if (list[i].Key.Equals(key) && list[i] != null) {
        return list[i].Value;
      }
    }
    return null;
  }



  public static bool ContainsKey(this List<MaterialContainer.FloatKeyValuePair> list, string key) {
    if (list == null) {
      return false;
    }
    for (int i = 0; i < list.Count; i++) {
      if (list[i] != null && list[i].Key.Equals(key)) {
        return true;
      }
    }
    return false;
  }
  public static void SetValue(this List<MaterialContainer.FloatKeyValuePair> list, string key, float value) {
    if (list == null) {
      return;
    }
    for (int i = 0; i < list.Count; i++) {
      if (list[i].Key.Equals(key) && list[i] != null) {
        list[i].Value = value;
        return;
      }
    }
    list.Add(new MaterialContainer.FloatKeyValuePair(key, value));
  }
  /// <summary>
  /// A missing key gives 0f, the same value as a key stored with 0f.
  /// </summary>
  public static float GetValue(this List<MaterialContainer.FloatKeyValuePair> list, string key) {
    if (list == null) {
      return 0f;
    }
    for (int i = 0; i < list.Count; i++) {
      if (list[i].Key.Equals(key) && list[i] != null) {
        return list[i].Value;
      }
    }
    return 0f;
  }
}
