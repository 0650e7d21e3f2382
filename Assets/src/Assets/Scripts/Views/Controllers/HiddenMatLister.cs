/*
 * Builds a list of colourable material slots found on scene objects and lets the user recolour
 * each slot or reset it to a default material. UpdateConfs scans every MaterialSetter and keeps
 * one row per distinct container in mts, while conts maps every container to its setter, so one
 * row can drive several setters. CreateList then clones the matContGUI template once per row.
 * Recolouring and resetting both walk conts and apply the result to each setter whose container
 * equals the clicked one. Resets run as coroutines with the canvas group locked until they finish,
 * and they end by rebuilding the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HiddenMatLister : MonoBehaviour
{
    /// <summary>
    /// Maps every collected container to the MaterialSetter it came from. Its keys include the
    /// duplicates that mts leaves out, which is how one row reaches all matching setters.
    /// </summary>
    private Hashtable conts;

    /// <summary>
    /// Template row: it is cloned for each entry, and its parent is used as the list container.
    /// </summary>
    public MatContGUI matContGUI;

    public CanvasGroup cg;

    /// <summary>
    /// Row objects created by CreateList; they are destroyed on rebuild and when the component is
    /// disabled.
    /// </summary>
    private List<GameObject> confs = new List<GameObject>();

    /// <summary>
    /// One container per distinct material slot, in scan order; containers are compared with
    /// EqualsTo.
    /// </summary>
    private List<ChangeMatContainer> mts;

    /// <summary>
    /// Row whose colour chooser is open; the chooser callbacks read it after this method returns.
    /// </summary>
    private ChangeMatContainer clickedCMC;

     // ----------------------------------------------------- Functions for buttons
    public void CreateMatsBaloon()
    {
        // The list works only in 3D mode; otherwise a hint is shown and the panel is left as it
        // was.
        if (!URGui.in3D)
        {
            UITHintManager.ShowHint("This option available only in 3d");
            return;
        }
        gameObject.SetActive(true);
        UpdateConfs();
    }

    private void OnDisable()
    {
        for (int i = 0; i < confs.Count; i++)
        {
            Destroy(confs[i]);
        }
    }

    private void UpdateConfs()
    {
        // FindObjectsOfType returns only active objects, so setters on inactive objects get no
        // row.
        MaterialSetter[] array = FindObjectsOfType(typeof(MaterialSetter)) as MaterialSetter[];
        if(array != null)
        {
            // Both collections are rebuilt from scratch on each scan, so containers from earlier
            // scans are dropped.
            mts = new List<ChangeMatContainer>();
            conts = new Hashtable();
            for(int i = 0; i < array.Length; i++)
            {
                MaterialSetter materialSetter = array[i];
                SurfacedObject pOPObject = CUtility.GetPOPObject(materialSetter.gameObject) as SurfacedObject;
                // Setters with no configs, or not belonging to a SurfacedObject, are skipped; the
                // object is needed to ask whether the slot's material type is unsupported.
                if (materialSetter.confs != null && materialSetter.confs.Count != 0 && !(pOPObject == null))
                {
                    for (int j = 0; j < materialSetter.confs.Count; j++ )
                    {
                        MeshMatConfig confFromList = materialSetter.confs[j];
                        if(!(confFromList.mr == null))
                        {
                            if (confFromList.canBeColored)
                            {
                                ChangeMatContainer changeMatContainer = new ChangeMatContainer(confFromList, false, pOPObject.GetMatWithId(confFromList.id).IsMaterialTypeUnsupported);
                                // The duplicate check uses EqualsTo, so equal slots on several
                                // setters produce a single row, while each of them is still
                                // recorded in conts below.
                                if (!ListContains(mts, changeMatContainer))
                                {
                                    mts.Add(changeMatContainer);
                                }
                                conts.Add(changeMatContainer, materialSetter);
                            }
                        }
                    }    
                }
            }
        }

        
        CreateList();
    }

    private bool ListContains(List<ChangeMatContainer> _l, ChangeMatContainer cmc)
    {
        // A null list or a null container gives false.
        if(_l != null && cmc != null)
        {
            for (int i = 0; i < _l.Count; i++)
            {
                if (_l[i].EqualsTo(cmc))
                {
                    return true;
                }
            }
        }
        return false;
        
    }

    public void CreateList()
    {
        // Old rows are destroyed before new ones are made, so repeated calls do not stack rows.
        for (int i = 0; i < confs.Count; i++)
        {
            Destroy(confs[i]);
        }
        confs = new List<GameObject>();
        for (int i = 0; i < mts.Count; i++)
        {
            GameObject gameObject = Instantiate(matContGUI.gameObject) as GameObject;
            gameObject.SetActive(true);
            // Passing false keeps the clone's local layout the same as the template's under the
            // shared parent.
            gameObject.transform.SetParent(matContGUI.transform.parent, false);
            MatContGUI component = gameObject.GetComponent<MatContGUI>();
            if (component != null)
            {
                component.SetupMatContainer(mts[i]);
                confs.Add(gameObject);
            }
            else
            {
                // A clone without MatContGUI is discarded rather than kept as an empty row.
                Destroy(gameObject);
            }
        }
    }

    public void OnChooseColor(MatContGUI _mc)
    {
        clickedCMC = _mc.cmc;
        // Opens the chooser on the row's first colour entry. The first callback writes each picked
        // colour to the container and to the row's swatch; the second builds the modification and
        // applies it to the scene.
        POPColorChooser.CreateColorChooser(clickedCMC.colorsPropNames[0].color, delegate(Color _c)
        {
            clickedCMC.colorsPropNames[0].color = _c;
            _mc.colorImage.color = _c;
        }, delegate
        {
            // A new MatMod is made from the colour if none exists; otherwise its first colour set
            // is replaced with one for the "_Color" property.
            if (clickedCMC.mod == null)
            {
                clickedCMC.mod = new MatMod(clickedCMC.colorsPropNames[0].color);
            }
            else
            {
                clickedCMC.mod.colorSets[0] = new ColorSet(clickedCMC.colorsPropNames[0].color, "_Color");
            }
            // The clone is taken before the loop because the loop sets mod to null on every key,
            // and that can include clickedCMC itself.
            MatMod mod = clickedCMC.mod.Clone();
            foreach (ChangeMatContainer key in conts.Keys)
            {
                key.mod = null;
                if (key.EqualsTo(clickedCMC))
                {
                    // Each matching setter gets its own copy of the modification, together with
                    // the slot's current lot and sub id.
                    SetterInfo setterInfo = new SetterInfo(key.mmConfig.id, key.setupedLot);
                    setterInfo.mod = mod.Clone();
                    setterInfo.subId = key.mmConfig.subId;
                    MaterialSetter materialSetter = conts[key] as MaterialSetter;
                    if (materialSetter != null)
                    {
                        materialSetter.SetupMatConfigFromLot(setterInfo);
                    }
                }
            }
        }, true, null, null);
    }

    public void OnCearAll()
    {
        // Interaction stays off until the coroutine's completion callback turns it back on.
        cg.interactable = false;
        CommonHelper.RunCoroutine(ClearAll(mts), delegate
        {
            cg.interactable = true;
        });
    }

    public void ClearMat(MatContGUI _mc)
    {
        // Resetting means applying the catalogue's default material lot to the slot; the list is
        // then rebuilt so the rows show the new state.
        Lot l = CatalogObjectStatic.DefaultMaterialLot;
        cg.interactable = false;
        CommonHelper.RunCoroutine(UpdateMat(_mc.cmc, l), delegate
        {
            UpdateConfs();
            cg.interactable = true;
        });
        
    }

    private IEnumerator ClearAll(List<ChangeMatContainer> _c)
    {
        bool done;
        Lot defaultMaterialLot = CatalogObjectStatic.DefaultMaterialLot;
        // Slots are reset one at a time: the completion callback sets done, and the flag is polled
        // once per frame, so the next reset starts only after the previous one finishes.
        for (int i = 0; i < _c.Count; i++)
        {
            done = false;
            CommonHelper.RunCoroutine(UpdateMat(_c[i], defaultMaterialLot), delegate
            {
                done = true;
            });
            while (!done)
            {
                yield return null;
            }
        }
        // After all resets the rows are rebuilt, and TryFreeResources is awaited in the same way
        // before the coroutine ends.
        UpdateConfs();
        done = false;
        CommonHelper.RunCoroutine(ResourceCollector.TryFreeResources(), delegate
        {
            done = true;
        });
        while (!done)
        {
            yield return null;
        }
    }

    private IEnumerator UpdateMat(ChangeMatContainer _cmc, Lot _l)
    {
        bool done = false;
        // The lot's source texture is loaded before any setter is changed.
        CommonHelper.RunCoroutine(_l.LoadSourceTex(false), delegate
        {
            foreach (ChangeMatContainer key in conts.Keys)
            {
                // Every key's modification is cleared here, so setterInfo.mod below is always null
                // and matching setters receive the plain lot.
                key.mod = null;
                if (key.EqualsTo(_cmc))
                {
                    SetterInfo setterInfo = new SetterInfo(key.mmConfig.id, _l);
                    setterInfo.mod = key.mod;
                    setterInfo.subId = key.mmConfig.subId;
                    MaterialSetter materialSetter = conts[key] as MaterialSetter;
                    if (materialSetter != null)
                    {
                        materialSetter.SetupMatConfigFromLot(setterInfo);
                    }
                }
            }
            done = true;
        });
        while (!done)
        {
            yield return null;
        }
    }
}
