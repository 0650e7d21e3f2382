/*
 * Holds one bulb's light values. Init points the bulb's hint-click children at a parent object,
 * and ApplyColor pushes a colour into the bulb's self-luminous materials.
 */
using UnityEngine;

public class BulbContainer : MonoBehaviour {
	public float intensity = 710;
	public float intKof = 1;
	public float angle = 90;
	public MaterialSetter materialSetter;
	public Color lightColor = Color.white.gamma;
	public void Init(GameObject parent) {
		materialSetter = GetComponent<MaterialSetter>();
		foreach (var click in GetComponentsInChildren<ShowHintClickMe>()) {
			click.forGO = parent;
		}
	}

    /// <summary>
    /// The colour is always stored. Only materials whose name contains selfluminous are recoloured;
    /// when materialSetter or its confs is null, nothing is recoloured.
    /// </summary>
    public void ApplyColor(Color col) {
        lightColor = col;
        if (materialSetter == null || materialSetter.confs == null) {
            return;
        }
        for (int i = 0; i < materialSetter.confs.Count; i++) {
            MaterialContainer mc = materialSetter.confs[i].mr.SharedMaterialContainer();

            if (mc.name.Contains("selfluminous")) {
                mc.color = col;
                materialSetter.confs[i].mr.ApplyMaterialFromContainer();
            }
        }
    }
}
