/*
 * Prepares the child meshes of an outer-wall object for display and material editing, then applies
 * stored materials to them. CombineAllMeshes gives every descendant a concrete wall material, the
 * Wall3D layer, a hint component, a mesh collider and one MaterialSetter entry. It then starts
 * SetupMatsIE, which preloads each stored material lot and broadcasts it through the hierarchy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OutWallsCombiner : SurfacedObject
{
    private void CombineAllMeshes()
    {
        Transform[] allChildren = gameObject.GetComponentsInChildren<Transform>();
        for (int i = 0; i < allChildren.Length; i++)
        {
            // Skips entries destroyed since the lookup, via Unity's null check, and the root
            // itself, which GetComponentsInChildren includes.
            if (!allChildren[i]
                        ||
                        allChildren[i] == transform
                        )
            {
                continue;
            }

            var _t = allChildren[i].gameObject;
            _t.GetComponent<Renderer>().sharedMaterial = MaterialsManager.GenerateMaterialFromProps(MaterialType.WallBeton);
            _t.layer = LayerMask.NameToLayer("Wall3D");
            _t.AddComponent<ShowHintClickMe>();
            MeshCollider mc = _t.GetComponent<MeshCollider>();
            if (mc == null)
            {
                // Reading MeshFilter.mesh gives the filter its own mesh instance, which the
                // collider then shares.
                _t.AddComponent<MeshCollider>().sharedMesh = _t.GetComponent<MeshFilter>().mesh;
            }
            else
            {
                mc.sharedMesh = _t.GetComponent<MeshFilter>().mesh;
            }

            _t.AddComponent<SetMaterialReferer>().RefDo = (setter) =>
            {
                SetupMats(setter);
                Debug.Log(gameObject.name);
            };

            var ms = _t.GetComponent<MaterialSetter>();
            if (ms == null)
            {
                ms = _t.AddComponent<MaterialSetter>();
            }

            ms.confs = new List<MeshMatConfig>();
            MeshMatConfig conf = new MeshMatConfig();
            // Each child gets one config whose id is its name plus "_out_wall", all under subId
            // "walls_out".
            conf.id = allChildren[i].name+"_out_wall";
            conf.subId = "walls_out";
            conf.matIndx = 0;
            conf.typeOfMat = MaterialType.WallBeton;
            conf.mr = _t.GetComponent<Renderer>() as MeshRenderer;
            conf.caption = LanguageManager.GetTranslateWord("93_colwall");
            ms.confs.Add(conf);
        }
        StartCoroutine(SetupMatsIE());
    }

    public IEnumerator SetupMatsIE()
    {
        // MaterialsSetuped stays false while lots preload and turns true only after every stored
        // entry has been broadcast.
        MaterialsSetuped = false;
        if (_matsOfFurniture != null)
        {
            foreach (string id in _matsOfFurniture.Keys)
            {
                if (_matsOfFurniture[id] != null)
                {
                    if (_matsOfFurniture[id].lot != null)
                    {
                        yield return StartCoroutine(_matsOfFurniture[id].lot.Preload(false));
                    }
                    var _setter = new SetterInfo(id, _matsOfFurniture[id].lot);
                    _setter.mod = _matsOfFurniture[id].mod;
                    // Sent to this object and all its children; DontRequireReceiver avoids an
                    // error when no component handles the message.
                    gameObject.BroadcastMessage("OnlySetupMatConfigFromLot", _setter, SendMessageOptions.DontRequireReceiver);
                }

            }
        }
        MaterialsSetuped = true;

    }

    void OnDestroy()
    {        
        Clear();
    }
}
