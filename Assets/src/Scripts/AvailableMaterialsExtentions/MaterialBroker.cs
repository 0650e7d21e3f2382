/*
 * A component that holds a MaterialContainer for its GameObject and pushes it onto the Renderer.
 * The setters change only the container, and Apply or ResetMaterialLink carry it to the renderer.
 * MaterialsManager creates the container on first read when none is set. MaterialBrokerStatic adds
 * Renderer extensions that get the broker through TryAddComponent and apply changes at once.
 */
using ModelsEngine;
using UnityEngine;

public class MaterialBroker : MonoBehaviour, ModelsEngine.Converter.IMaterialBroker {

  public MaterialContainer MaterialContainer {
    get {
      if (materialContainer == null) {
        materialContainer = MaterialsManager.GenerateMaterialFromProps();
      }
      return materialContainer;
    }
  }
  /// <summary>
  /// Because this field is serialized, a stored container is used and no new one is generated.
  /// </summary>
  [SerializeField] MaterialContainer materialContainer;


  #region IMaterialBroker implementations

  public void SetAngle(float angle) {
    MaterialsManager.SetMaterialAngle(MaterialContainer, angle);
  }

  public void SetColor(Color color) {
    MaterialContainer.color = color;
  }

  public void SetLightmap(Texture lightmap) {
    MaterialContainer.SetTexture("_LightMap", lightmap);
  }

  public void SetMainTexture(Texture mainTexture) {
    MaterialContainer.mainTexture = mainTexture;
  }

  public void SetMainTextureOffset(Vector2 mainTextureOffset) {
    MaterialContainer.mainTextureOffset = mainTextureOffset;
  }

  public void SetMainTextureScale(Vector2 mainTextureScale) {
    MaterialContainer.mainTextureScale = mainTextureScale;
  }

  public void SetName(string name) {
    MaterialContainer.name = name;
  }

  public void SetFromMaterialContainer(MaterialContainer matCont) {
    // Moves the current non-null lightmap into the incoming container, which is changed in place.
    // The broker then keeps that container by reference, so later edits through the broker also
    // change the caller's object.
    if (materialContainer != null && materialContainer.GetTexture("_LightMap") != null) {
      matCont.SetTexture("_LightMap", materialContainer.GetTexture("_LightMap"));
    }
    materialContainer = matCont;
  }

  public void SetFromMaterial(Material mat) {
    MaterialContainer.FromMaterial(mat);
  }

  /// <summary>
  /// Each setter writes only to the container; nothing reaches the renderer until Apply or
  /// ResetMaterialLink.
  /// </summary>
  public void SetParameters(string name, Texture mainTexture, Color color, float angle, Vector2 mainTextureScale, Vector2 mainTextureOffset, Texture lightmap) {
    SetName(name);
    SetMainTextureScale(mainTextureScale);
    SetMainTextureOffset(mainTextureOffset);
    SetMainTexture(mainTexture);
    SetLightmap(lightmap);
    SetColor(color);
    SetAngle(angle);
  }
  #endregion


  /// <summary>
  /// Caches the Renderer. Returns false when the object has none, and then Apply and
  /// ResetMaterialLink do nothing.
  /// </summary>
  bool InitRenderer() {
    if (_renderer != null) {
      return true;
    }
    _renderer = GetComponent<Renderer>();
    return _renderer != null;
  }

  Renderer _renderer;
  /// <summary>
  /// Writes into sharedMaterial, so every renderer sharing it sees the change. If sharedMaterial is
  /// null, ApplyToMaterial returns without effect.
  /// </summary>
  public void Apply() {
    if (!InitRenderer()) {
      return;
    }
    MaterialContainer.ApplyToMaterial(_renderer.sharedMaterial);
  }

  /// <summary>
  /// Gives this renderer a newly built Material, which replaces the material it used before.
  /// </summary>
  public void ResetMaterialLink() {
    if (!InitRenderer()) {
      return;
    }
    _renderer.material = MaterialContainer.ToMaterial();
  }
}





public static class MaterialBrokerStatic {
  public static MaterialContainer SharedMaterialContainer(this Renderer r) {
    return r.gameObject.TryAddComponent<MaterialBroker>().MaterialContainer;
  }
  public static void SetSharedMaterialContainer(this Renderer r, MaterialContainer cont) {
    MaterialBroker broker = r.gameObject.TryAddComponent<MaterialBroker>();
    broker.SetFromMaterialContainer(cont);

    // With no material, a new one is built from cont; otherwise the existing shared material is
    // updated in place.
    if (r.sharedMaterial == null) {
      r.sharedMaterial = cont.ToMaterial();
    } else {
      cont.ApplyToMaterial(r.sharedMaterial);
    }
  }

  public static void ApplyMaterialContainerChanges(this Renderer r) {
    MaterialContainer cont = r.SharedMaterialContainer();

    if (r.sharedMaterial == null) {
      r.sharedMaterial = cont.ToMaterial();
    } else {
      cont.ApplyToMaterial(r.sharedMaterial);
    }
  }

  /// <summary>
  /// Apply does nothing when the renderer has no sharedMaterial, so the texture then stays only in
  /// the container.
  /// </summary>
  public static void SetSharedMaterialMainTexture(this Renderer r, Texture tex) {
    MaterialBroker broker = r.gameObject.TryAddComponent<MaterialBroker>();
    broker.SetMainTexture(tex);
    broker.Apply();
  }

  public static void SetSharedMaterialMainColor(this Renderer r, Color color) {
    MaterialBroker broker = r.gameObject.TryAddComponent<MaterialBroker>();
    broker.MaterialContainer.color = color;
    broker.Apply();
  }

}
