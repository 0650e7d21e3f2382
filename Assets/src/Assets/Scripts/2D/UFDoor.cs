/*
 * Places a door opening on a plan wall, keeps its transform, open direction and room links in step
 * with that wall, and fills its 3D model with replaceable sub-parts. CalculateVerts is the hub:
 * width, height, floor offset, open type, mirroring and deserialization each change a field and
 * then call it to work out position, facing and scale again. BuildReplacedElement reads the lot's
 * ReplaceableElement JSON entries, stores the chosen lot ids as options, fetches those lots and
 * hands each to PlaceSubFurniture. PlaceSubFurniture swaps the children of matching dum_ dummies
 * for new instances and then applies material sets through SetupSets. SerializeToFS and
 * UpdateFromFS carry the same fields through FSDoor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class UFDoor : UFHole, IMovable
{
	/// <summary>
	/// A two-bit code read by CalculateVerts: bit 0 reverses the direction the right axis takes
	/// along the wall, and bit 1 negates the X scale. MirrorObject toggles bit 1 (0↔2, 1↔3) and
	/// ChangeOpenDir toggles bit 0 (0↔1, 2↔3).
	/// </summary>
	public int openType = 1;
	public float direction;
	/// <summary>
	/// Set of allowed openType values, one bit per type; a mask of 5 (binary 101) allows types 0
	/// and 2 only.
	/// </summary>
	public int openTypeMask;

	#region SaveRestore

	/// <summary>
	/// Point on the wall where the door sits, set by CalculateVerts from startPointDist.
	/// </summary>
	private Vector3 center;
	/// <summary>
	/// Snapshot of height, width and openType, taken by SetDoorsStartData.
	/// </summary>
	private float prevH;
	private float prevW;
	private int prevType;

	#endregion

	/// <summary>
	/// For a door that is not transformable, removes the over-floor, height and resize option
	/// components.
	/// </summary>
	public void UpdateState()
	{
		if (!isTransformable)
		{
			GameObject go = gameObject;
			go.DestroyComponent<COverFloorControl>();
			go.DestroyComponent<CHeightOption>();
			go.DestroyComponent<ResizeOption>();
		}
	}

	/// <summary>
	/// Offset from the door by doorPoint: fY along forward and fX along right, with fX taking the
	/// sign of the X scale so a mirrored door gets the point on the other side. Returns zero when
	/// there is no door point; GetMyRoom uses this point to find a room.
	/// </summary>
	public Vector3 pointPosition
	{
		get
		{
			if (opObject != null && opObject.doorPoint != null)
				return thisTransform.position + thisTransform.forward * opObject.doorPoint.fY +
				       Mathf.Sign(thisTransform.localScale.x) * thisTransform.right * opObject.doorPoint.fX;
			return Vector3.zero;
		}
	}

	/// <summary>
	/// Faces forward, or backward when the door point lies behind (fY &lt; 0). The length is
	/// free*(0.5 - ShiftToOpenDirection), where free is the wall width minus the used width.
	/// Example: wall 0.3 and depth 0.1 give free 0.2; a modifier of 0 gives 0.1, and 0.5 gives 0.
	/// </summary>
	public Vector3 OpenDirectionShift
	{
		get
		{
			var openD = transform.forward;
			if (opObject != null && opObject.doorPoint != null && opObject.doorPoint.fY < 0)
				openD *= -1;
			float shiftToOpenDirection = CUtility.ToFloat(lot.Get2DModifierValue("ShiftToOpenDirection", ""), 0f);
			// With DoorPattern the used width is capped at the wall width, so free depth is never
			// negative; without it, a lot deeper than the wall gives a negative shift.
			float usedWidth = lot.HasModifier("DoorPattern")
				? Mathf.Min(myWall.width, lot.size.z)
				: lot.size.z;
			return openD * ((myWall.width - usedWidth) * 0.5f - (myWall.width - usedWidth) * shiftToOpenDirection);
		}
	}

	private void Instansed3DGO(GameObject go)
	{
		instanceGO = go;
	}

	/// <summary>
	/// The _MIRRORED suffix is what ForceClose and PlaceSubFurniture test to choose the mirrored
	/// clip and scale.
	/// </summary>
	private void Instansed3DGOI(GameObject go)
	{
		instanceGO = go;
		go.name += "_MIRRORED";
		go.MirrorByX();
	}

	/// <summary>
	/// Picks the "do" clip, or "do_mirror" for a mirrored instance. It plays the clip backwards
	/// when the default pose is closed and doState is set, and forwards when the default is open
	/// and doState is clear; any other combination does nothing.
	/// </summary>
	public void ForceClose()
	{
		if (instanceGO == null) return;
		AnimationPlayer ap = instanceGO.GetComponent<AnimationPlayer>();
		if (ap == null) return;
		string an = "do";
		if (instanceGO.name.Contains("MIRRORED"))
			an += "_mirror";

		if (ap.defaultIsClose && doState)
		{
			instanceGO.SendMessage("PlayBackForce", an, SendMessageOptions.DontRequireReceiver);
		}

		if (!ap.defaultIsClose && !doState)
		{
			instanceGO.SendMessage("PlayForwForce", an, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Passes itself as pobj so the chosen lots are stored in this door's options.
	/// </summary>
	public IEnumerator BuildReplacedElement()
	{
		yield return StartCoroutine(BuildReplacedElement(instanceGO, lot, this));
	}

	public static IEnumerator BuildReplacedElement(GameObject go, Lot _lot, SurfacedObject pobj = null)
	{
		if (go == null) yield break;
		yield return null;
		List<string> rEl = _lot.Get2DModifierValues("ReplaceableElement");
		if (rEl != null)
		{
			List<string> lotsId = new List<string>();
			List<string> dumesName = new List<string>();
			List<Hashtable> rElH = new List<Hashtable>();
			for (int i = 0; i < rEl.Count; i++)
			{
				Hashtable replaceableElement = JSON.JsonDecodeH(rEl[i]);
				if (replaceableElement != null)
					rElH.Add(replaceableElement);
			}

			// Entries are sorted by "order", with a missing value counting as 0; the float is
			// truncated, so 1.9 sorts as 1.
			rElH.Sort((Hashtable a,Hashtable b)=>
			{
				int aa = (int) CUtility.TryGetFloat(a, "order", 0);
				int bb = (int)CUtility.TryGetFloat(b, "order", 0);

				return aa.CompareTo(bb);
			});
			
			for (int i = 0; i < rElH.Count; i++)
			{
				Hashtable replaceableElement = rElH[i];
				// Entries without a type or dumName are skipped.
				if (!string.IsNullOrEmpty(replaceableElement.TryGetValue("type", string.Empty).ToString()))
				{
					string dumName = replaceableElement.TryGetValue("dumName", string.Empty).ToString();
					if (!string.IsNullOrEmpty(dumName))
					{
						// A lot stored in the option "s_re"+dumName wins over the entry's default.
						// When the default is used, it is written back so later builds reuse it.
						string lotId = pobj != null ? pobj.GetOption("s_re" + dumName, string.Empty).ToString() : "";
						string defLotId = replaceableElement.TryGetValue("default", string.Empty).ToString();
						if (string.IsNullOrEmpty(lotId))
						{
							lotId = defLotId;
							if (!string.IsNullOrEmpty(lotId) && pobj != null)
							{
								pobj.SetOption("s_re" + dumName, lotId);
							}
						}
							

						if (!string.IsNullOrEmpty(lotId))
						{
							string otherLotsString = replaceableElement.TryGetValue("other", string.Empty).ToString();
							if (!string.IsNullOrEmpty(otherLotsString))
							{
								// The default is put first in the alternatives: default "A" and
								// other "B,C" store "A,B,C".
								otherLotsString = defLotId + "," + otherLotsString;
								if (pobj != null)
								{
									pobj.SetOption("s_SelectedLotsFor_" + dumName, otherLotsString);
								}
							}
							string otherFiltersString = replaceableElement.TryGetValue("otherFilters", string.Empty).ToString();
							if (!string.IsNullOrEmpty(otherFiltersString) && pobj != null)
							{
								pobj.SetOption("s_SelectedFiltersFor_" + dumName, otherFiltersString);
							}

							// The two lists grow together, so index i pairs a lot id with its
							// dummy name.
							lotsId.Add(lotId);
							dumesName.Add(dumName);
						}
					}
				}
			}

			// Fetches every selected lot in one batch, so GetLotById can resolve them in the loop
			// below.
			yield return CatalogObjectStatic.GetLotsByIds(lotsId);

			for (int i = 0; i < dumesName.Count; i++)
			{
				// When a DoorRootChanger is present, parts go under its root instead.
				if (go.GetComponent<DoorRootChanger>() != null)
					yield return PlaceSubFurniture(go.GetComponent<DoorRootChanger>().root, dumesName[i], CatalogObjectStatic.GetLotById(lotsId[i]));
				else
					yield return PlaceSubFurniture(go, dumesName[i], CatalogObjectStatic.GetLotById(lotsId[i]));
			}
		}
	}

	public void SetupSubFurniture(string dumName, Lot lot, Action callback = null)
	{
		SetupSubFurniture(instanceGO, dumName, lot, this, callback);
	}

	/// <summary>
	/// Starts placement without waiting for it and records lot.id as the selection at once;
	/// callback runs when the coroutine ends.
	/// </summary>
	public static void SetupSubFurniture(GameObject go, string dumName, Lot lot, SurfacedObject pobj, Action callback = null)
	{
		if (go == null)
		{
			return;
		}

		if (go.GetComponent<DoorRootChanger>() != null)
		{
			CommonHelper.RunCoroutine(PlaceSubFurniture(go.GetComponent<DoorRootChanger>().root, dumName, lot), () => { callback?.Invoke(); });
			if (pobj != null)
			{
				pobj.SetOption("s_re" + dumName, lot.id);
			}
		}
		else
		{
			CommonHelper.RunCoroutine(PlaceSubFurniture(go, dumName, lot), () => { callback?.Invoke(); });
			if (pobj != null)
			{
				pobj.SetOption("s_re" + dumName, lot.id);
			}
		}
	}

	/// <summary>
	/// Puts lot's model into every dummy whose name contains "dum_"+dumName, then applies the lot's
	/// material sets. The host is goOn's POPObject instance when it has one.
	/// </summary>
	public static IEnumerator PlaceSubFurniture(GameObject goOn, string dumName, Lot lot)
	{
		if (lot == null || string.IsNullOrEmpty(dumName)) yield break;

		POPObject pop = goOn.GetPOPObject();
		GameObject instGo = pop != null ? pop.instanceGO : goOn;
		ParametricDoor pdc = instGo.GetComponent<ParametricDoor>();
		// For a parametric door, a PlatbandProfile modifier makes it rebuild the platband mesh and
		// stop there; an unparsable PlatbandType becomes -1. Without a profile, any existing
		// procedural platband is destroyed and the model path below is used.
		if (dumName == "platband" && pdc != null)
		{
			int index = -1;
			if (!int.TryParse(lot.Get2DModifierValue("PlatbandType"), out index))
			{
				index = -1;
			}

			string profile = lot.Get2DModifierValue("PlatbandProfile");
			if (!string.IsNullOrEmpty(profile))
			{
				pdc.RebuildPlatbandMesh(index, profile);
				LoadManager.PrepareObjectToPOP(pdc.commPlatband, lot, instGo.GetComponent<MaterialSetter>(), false);

				bool end1 = false;
				CommonHelper.RunCoroutine(SetupSets(lot, instGo), () => { end1 = true; });

				while (!end1)
				{
					yield return null;
				}
				yield break;
			}else if (pdc.commPlatband != null)
			{
				Destroy(pdc.commPlatband);
			}
		}

		// Stops without a source file or without a matching dummy.
		if (string.IsNullOrEmpty(lot.sourceFileURL)) yield break;
		List<GameObject> dummies = goOn.GetObjectsByContainsName("dum_" + dumName);
		if (dummies == null || dummies.Count <= 0) yield break;

		bool end = false;
		CommonHelper.RunCoroutine(lot.LoadObjects(), () => { end = true; });

		while (!end) yield return null;
		for (int i = 0; i < dummies.Count; i++)
		{
			List<GameObject> subFurnitures = dummies[i].GetObjectsByContainsName("dum_");
			Dictionary<string, GameObject> sfDic = null;
			if (subFurnitures != null && subFurnitures.Count > 1)
			{
				//если количество дамми > 1, то ставить в 0 ый скорее всего нельзя
				subFurnitures.RemoveAt(0);
				sfDic = new Dictionary<string, GameObject>();

				// Detaches the first child of each remaining nested dummy and keys it by the
				// dummy's name cut at "_col", so "dum_handle_col2" becomes "dum_handle". Trimmed
				// names must be unique, because Add rejects a repeated key.
				for (int j = 0; j < subFurnitures.Count; j++)
				{
					foreach (Transform bro in subFurnitures[j].transform)
					{
						bro.parent = null;
						string nn = subFurnitures[j].name;
						int idx = nn.IndexOf("_col");
						if (idx > 0)
						{
							nn = nn.Substring(0, idx);
						}

						sfDic.Add(nn, bro.gameObject);
						break;
					}
				}

				yield return null;
			}

			// Clears the dummy's old content; parts saved in sfDic survive because they were
			// unparented.
			foreach (Transform bro in dummies[i].transform)
			{
				Destroy(bro.gameObject);
			}

			yield return null;

			GameObject go = null;
			if (lot.sourceGO != null)
			{
				Task<GameObject> igo = lot.sourceGO.Instantiate();
				yield return igo;
				go = igo.Result;
				go.SetActiveIfNot(true);
				MaterialsManager.DropMaterialsLinkToSource(go);
				go.transform.parent = dummies[i].transform;
				go.transform.localPosition = Vector3.zero;
				go.transform.localRotation = Quaternion.identity;
				go.transform.localScale = Vector3.one;
				MaterialsManager.SetupRealShadersByMatName(go, false);

				// Net result: on a mirrored host, a plain dummy's part ends with negative world X
				// and is renamed, while an _mz dummy's part ends positive. On an unmirrored host,
				// only _mz dummies get -1 X, so _mz marks parts mirrored opposite to the door.
				if (goOn.name.Contains("_MIRRORED"))
				{
					if (!dummies[i].name.Contains("_mz"))
					{
						go.transform.localScale = new Vector3(-1 * Mathf.Sign(go.transform.lossyScale.x), 1, 1);
						go.name += "_MIRRORED";
					}
					else
					{
						go.transform.localScale = new Vector3(Mathf.Sign(go.transform.lossyScale.x), 1, 1);
					}
				}
				else
				{
					if (dummies[i].name.Contains("_mz"))
					{
						go.transform.localScale = new Vector3(-1, 1, 1);
						go.name += "_MIRRORED";
					}
				}

				// Saved parts go under same-named nodes of the new model at zero offset; parts
				// with no such node are destroyed.
				if (sfDic != null)
				{
					foreach (string k in sfDic.Keys)
					{
						var o = dummies[i].GetObjectByContainsName(k);
						if (o != null)
						{
							sfDic[k].transform.parent = o.transform;
							sfDic[k].transform.localPosition = Vector3.zero;
							sfDic[k].transform.localRotation = Quaternion.identity;
						}
						else
						{
							Destroy(sfDic[k]);
						}
					}
				}
				LoadManager.PrepareObjectToPOP(go, lot, instGo.GetComponent<MaterialSetter>(), true);
				if (pdc != null)
				{
					// The leaf is fitted to LeafSize plus any OverSize modifier. It uses
					// SetRootSize when FurnitureScaler parts exist, otherwise it scales X and Y by
					// the ratio: a 0.9-wide model for a 0.8 leaf gets X × 0.889.
					if (dumName == "leaf")
					{
						Vector3 newS = pdc.LeafSize;
						Vector3 oldS = go.GetBoundsOfHierarchy().size;
						string shs = lot.Get2DModifierValue("OverSize");
						if (!string.IsNullOrEmpty(shs))
						{
							Vector3 s = shs.ParseVector();
							newS += s;
						}

						var fs = go.GetComponentsInChildren<FurnitureScaler>();
						if (fs != null && fs.Length > 0)
						{
							for(int fss = 0; fss < fs.Length; fss++) fs[fss].shiftDummiesByThis = true;
							go.BroadcastMessage("SetRootSize", newS, SendMessageOptions.DontRequireReceiver);
						}
						else
						{
							Vector3 scaler = go.transform.localScale;
							scaler.x *= newS.x / oldS.x;
							scaler.y *= newS.y / oldS.y;
							go.transform.localScale = scaler;
						}
					}
					else if (dumName == "platband")
					{
						Vector3 newHoleSize = pdc.PladbandHoleSize;
						Vector3 currentSize = go.GetBoundsOfHierarchy().size;
						Vector3 currentHls = Vector3.one;
						string HlSstring = lot.Get2DModifierValue("HoleSize");
						if (!string.IsNullOrEmpty(HlSstring))
						{
							currentHls = HlSstring.ParseVector();
						}else
						{
							currentHls = currentSize;
						}
						pdc.platbandLineWidth = (currentSize.x - currentHls.x) * 0.5f;

						string shs = lot.Get2DModifierValue("OverSize");
						if (!string.IsNullOrEmpty(shs))
						{
							Vector3 s = shs.ParseVector();
							newHoleSize += s;
						}

						var fs = go.GetComponentsInChildren<FurnitureScaler>();
						if (fs != null && fs.Length > 0)
						{
							for (int fss = 0; fss < fs.Length; fss++) fs[fss].shiftDummiesByThis = true;
							go.BroadcastMessage("SetRootSize", newHoleSize + currentSize - currentHls, SendMessageOptions.DontRequireReceiver);
						}
						else
						{
							Vector3 scaler = go.transform.localScale;
							scaler.x *= newHoleSize.x / currentHls.x;
							scaler.y *= newHoleSize.y / currentHls.y;
							go.transform.localScale = scaler;
						}

					}

				}

				// The flag is reused from the model load so the loop waits for the sets before
				// moving to the next dummy.
				end = false;
				CommonHelper.RunCoroutine(SetupSets(lot, instGo), () => { end = true; });

				while (!end)
				{
					yield return null;
				}

				sfDic = null;
			}
		}
	}

	/// <summary>
	/// Fetches the first lot of each set in one batch. Then, for each set, it loads that lot's
	/// textures when the lot resolved and broadcasts the set's config to goOn's hierarchy; sets
	/// with no lot ids are still broadcast.
	/// </summary>
	public static IEnumerator SetupSets(Lot _lot, GameObject goOn)
	{
		if (_lot == null || _lot.sets == null) yield break;

		List<string> lots = new List<string>();
		for (int i = 0; i < _lot.sets.Count; i++)
		{
			if (_lot.sets[i].lotids.Count > 0)
				lots.Add(_lot.sets[i].lotids[0]);
		}

		bool end = false;
		CommonHelper.RunCoroutine(CatalogObjectStatic.GetLotsByIds(lots), () => { end = true; });

		while (!end)
			yield return null;

		for (int i = 0; i < _lot.sets.Count; i++)
		{
			SetterInfo oInfo = new SetterInfo(_lot.sets[i], true);
			// Reset per set, so the wait happens only when a lot exists.
			end = false;
			if (oInfo.lot != null)
			{
				CommonHelper.RunCoroutine(oInfo.lot.LoadSourceTex(false), () => { end = true; });

				while (!end) yield return null;
			}

			goOn.BroadcastMessage("SetupMatConfigFromLot", oInfo, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// While collided, the hover state and colour are left alone; the hovered slot is cleared only
	/// if it holds this door and no drag is running.
	/// </summary>
	public override void UnHover()
	{
		base.UnHover();
		if (!HoleManager.isActive) return;

		if (!collided)
		{
			if (HoleManager.hoveredHole == this && !dragging)
				HoleManager.hoveredHole = null;
			ChooseColor();
		}
	}

	private void CreateEditBaloon()
	{
		if (myFloor.myFlat.ViewOnly) return;
		PlanObjectGUI.ShowSettingsFor(this);
	}

	private void SetDoorsStartData()
	{
		prevH = height;
		prevW = width;
		prevType = openType;
	}

	/// <summary>
	/// Applies only when the room at this spot on the wall is at least the lot's width, and caps
	/// the result at that room.
	/// </summary>
	private void MSSetDoorWidth(float _w)
	{
		float max = FUtilities.MaxWidthOnWall(myWall, thisTransform.position);
		if (max >= lot.size.x)
		{
			realWidth = Mathf.Clamp(_w, _w, max);
			CalculateVerts();
		}
	}

	/// <summary>
	/// Heights below 0.1 are ignored.
	/// </summary>
	private void MSSetDoorsHeight(float _h)
	{
		if (_h >= 0.1f)
		{
			height = _h;
			CalculateVerts();
		}
	}

	/// <summary>
	/// Example: ot 2 gives mask 4, and openTypeMask 6 (binary 110) passes.
	/// </summary>
	public bool ValidateOpenType(int ot)
	{
		int mask = 1 << ot;
		return (mask & openTypeMask) == mask;
	}

	/// <summary>
	/// A disallowed type returns false and leaves openType unchanged.
	/// </summary>
	public bool MSSetDoorsType(int _t)
	{
		if (!ValidateOpenType(_t)) 
			return false;
		
		openType = _t;
		CalculateVerts();
		
		return true;
	}

	/// <summary>
	/// Only in3d acts: it switches the view, then waits for the 3D instance.
	/// </summary>
	private void GoTo3DRedactor(bool in3d)
	{
		URGui gui = FindObjectOfType(typeof(URGui)) as URGui;
		if (gui != null)
		{
			if (in3d)
			{
				StartCoroutine(gui.ChangeView(1, () => { StartCoroutine(WaitForInstanceGO()); }));
			}
		}
	}

	/// <summary>
	/// Negative offsets are ignored.
	/// </summary>
	public void SetupOF(float tF)
	{
		if (tF >= 0)
		{
			over_floor = tF;
			CalculateVerts();
		}
	}

	public override void MirrorObject()
	{
		if (openType == 2)
			openType = 0;
		else if (openType == 0)
			openType = 2;
		else if (openType == 1)
			openType = 3;
		else if (openType == 3)
			openType = 1;
		CalculateVerts();
	}

	public void ChangeOpenDir()
	{
		if (openType == 2)
			openType = 3;
		else if (openType == 0)
			openType = 1;
		else if (openType == 1)
			openType = 0;
		else if (openType == 3)
			openType = 2;
		CalculateVerts();
	}

	private void CloneThisManWShift(Vector3 temp)
	{
		CloneThisMan();
	}

	/// <summary>
	/// The clone copies colours, floor offset, options and doState, can start dragging at once, and
	/// reports an add command to the undo callback.
	/// </summary>
	public override void CloneThisMan(bool startDrag = true, Action<ICommand> _urCallback = null)
	{
		UFDoor newH = HoleManager.CreateDoor(POPObject.AllocateId, myWall, this);
		if (newH != null)
		{
			StartCoroutine(newH.SetupColors(GetColors()));
			newH.over_floor = over_floor;
			if (startDrag)
				StartCoroutine(HoleManager.DragClonedHole(newH));
			newH.SetupOptions(GetOptions());
			newH.doState = doState;
			_urCallback?.Invoke(new URAddPOPObj(newH, true));
		}
	}

	/// <summary>
	/// Restores the catalog size; width is carried by the X scale, as in CalculateVerts.
	/// </summary>
	protected override async Task ResetTransformationToDefault()
	{
		realWidth = width = lot.size.x;
		height = lot.size.y;
		transform.localScale = new Vector3(width, 1, transform.localScale.z);
		CalculateVerts();
		gameObject.SendMessage("ResetOption", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// A non-transformable door cannot be removed this way; the undo record is taken before
	/// destruction.
	/// </summary>
	private void DestroyThisMan()
	{
		if (!isTransformable) return;
		UndoRedo.InsertIntoUndoRedo(new URDoorRemove(this));
		DestroyThis();
	}

	public override void Select()
	{
		base.Select();

		if (URGui.in2D)
		{
			if (isTransformable)
			{
				SendMessage("DrawOptionControl", SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				OpenDirectOption opDirOp = GetComponent<OpenDirectOption>();
				if (opDirOp != null) opDirOp.Invoke("DrawOptionControl", 0);
			}
		}

		CreateEditBaloon();
	}

	public Vector3 PosOnWall(UFWallsPlan _wall)
	{
		return FUtilities.MinDistToLinePos(_wall, thisTransform.position);
	}

	/// <summary>
	/// True only when _pos lies on the segment, where the two distances add up to the wall length;
	/// rounding can reject points right on the line.
	/// </summary>
	private bool PointInWall(UFWallsPlan _wall, Vector3 _pos)
	{
		Vector3 ss = _wall.pointStart.thisTransform.position, se = _wall.pointEnd.thisTransform.position;
		return (ss - se).magnitude >= (ss - _pos).magnitude + (se - _pos).magnitude;
	}

	/// <summary>
	/// Places the door at center and points its right axis from start to end, or from end to start
	/// when bit 0 is set; a curved wall uses the direction to a sample 0.01 further on.
	/// </summary>
	public override void CalculateVerts()
	{
		if (myWall == null || thisTransform == null) return;

		if (!myWall.curve)
		{
			center = Vector3.Lerp(myWall.pointStart.GetShiftPos(myWall), myWall.pointEnd.GetShiftPos(myWall), startPointDist);
			thisTransform.right = FUtilities.GetBit(openType, 0) == 0 ? (-myWall.pointStart.GetShiftPos(myWall) + myWall.pointEnd.GetShiftPos(myWall)).normalized : (myWall.pointStart.GetShiftPos(myWall) - myWall.pointEnd.GetShiftPos(myWall)).normalized;
		}
		else
		{
			center = BezjeInterp.GetInterPos(myWall, startPointDist);
			thisTransform.right = FUtilities.GetBit(openType, 0) == 0 ? -(BezjeInterp.GetInterPos(myWall, startPointDist) - BezjeInterp.GetInterPos(myWall, startPointDist + 0.01f)) : BezjeInterp.GetInterPos(myWall, startPointDist) - BezjeInterp.GetInterPos(myWall, startPointDist + 0.01f);
		}

		float x = FUtilities.GetBit(openType, 1) == 1 ? -1 : 1, y = 1;
		bool scaleDepth = true;
		scaleDepth = lot.scaleByZin2DView;
		scaleDepth = false;
		// X carries the signed width, and Z is set to the wall's width.
		thisTransform.localScale = new Vector3(x * realWidth, thisTransform.localScale.y, scaleDepth ? realWidth * y : myWall.width);
		thisTransform.localPosition = center + (scaleDepth ? thisTransform.localScale.z * 0.5f * thisTransform.forward : Vector3.zero);


		// Multiplying by x again gives the positive width: realWidth 0.9 with bit 1 set gives -0.9
		// × -1 = 0.9.
		width = thisTransform.localScale.x * x;

		ChooseColor();
		UpdateOPO();
		RecalcDrawerMesh();
		UpdateMyRoom();
		SetMyWallDirty();
	}

	/// <summary>
	/// myRoom is a side room whose only door is this one; failing that, the room under
	/// pointPosition; failing that, room1, or room2 when room1 is null.
	/// </summary>
	protected override void GetMyRoom(bool _count)
	{
		if (myWall == null) return;

		room1 = myWall.roomForPart1;
		room2 = myWall.roomForPart2;

		if (UGlobalParameters.PlanObjectGUI != null && UGlobalParameters.PlanObjectGUI.pobj == this)
		{
			UGlobalParameters.PlanObjectGUI.holeBelongModule.UpdateHoleRoomsNames(this);
		}

		if (!_count) return;
		myRoom = null;
		if (room1 != null)
		{
			List<UFDoor> doors = room1.GetDoors();
			if (doors.Count == 1 && doors[0] == this)
			{
				myRoom = room1;
				return;
			}
		}

		if (room2 != null)
		{
			List<UFDoor> doors = room2.GetDoors();
			if (doors.Count == 1 && doors[0] == this)
			{
				myRoom = room2;
				return;
			}
		}

		myRoom = Room.GetRoomUnderPoint(pointPosition, 1000f);
		if (myRoom == null)
		{
			if (room1 != null)
				myRoom = room1;
			else
				myRoom = room2;
		}
	}

	private void OnEndDragFromCatalog()
	{
		doState = true;
	}

	#region Serialization
	/// <summary>
	/// wallId is 0 when the door has no wall.
	/// </summary>
	public FSDoor SerializeToFS()
	{

		FSDoor fs = new FSDoor
		{
			lotID = this.lot.id,
			id = id,
			over_floor = over_floor,
			startPointDist = startPointDist,
			openType = openType,
			colors = GetColors(),
			doState = doState,
			options = GetOptions(),
			width = width,
			height = height,
			wallId = myWall != null ? myWall.id : 0
		};

		return fs;
	}

	public override string Serialize()
	{	
		return JSON.JsonEncodeH(SerializeToFS().GetHDoor(), true);
    }

	public override void Deserialize(string data, Action onDone, List<string> ids = null)
	{
		if (ids == null)
			ids = new List<string>();

		FSDoor fs = new FSDoor(JSON.JsonDecodeH(data), ref ids, ref ids);
		UpdateFromFS(fs, onDone);
	}

	/// <summary>
	/// A zero id or a negative startPointDist keeps the current value. With no wall it looks the
	/// wall up by id, and with a different wall id it moves the hole there. CalculateVerts runs
	/// before the asynchronous colour or set setup; onDone and CallOnObjectChange run only once
	/// that finishes.
	/// </summary>
	public void UpdateFromFS(FSDoor fsd, Action onDone = null)
	{
		doState = fsd.doState;

		if (fsd.id != 0)
		{
			id = fsd.id;
		}
		over_floor = fsd.over_floor;
		realWidth = width = fsd.width;
		height = fsd.height;
		doState = fsd.doState;
		if (fsd.startPointDist >= 0)
			startPointDist = fsd.startPointDist;
		openType = fsd.openType;
		SetupOptions(fsd.options);

		if (myWall == null)
		{
			myWall = myFloor.GetPOPObject(fsd.wallId) as UFWallsPlan;
		}else if(fsd.wallId != 0 &&  myWall.id != fsd.wallId)
		{
			myWall.RemoveHole(this);
			UFWallsPlan nmw = myFloor.GetPOPObject(fsd.wallId) as UFWallsPlan;
			if (nmw != null)
			{
				myWall = nmw;
			}
			myWall.AddHole(this);
			startDiff = 0f;
			
		}
		else
		{
			myWall.AddHole(this);
			startDiff = 0f;
		}
		
		CalculateVerts();

		if (fsd.colors != null && fsd.colors.Count > 0)
		{
			setsSetuped = true;
				CommonHelper.RunCoroutine(SetupColors(fsd.colors, true), () =>
				{
					if (instanceGO != null)
						CommonHelper.RunCoroutine(SetupMatsTo(instanceGO, false), () =>
						{
							onDone?.Invoke();
							CallOnObjectChange();
						});
					else
					{
						onDone?.Invoke();
						CallOnObjectChange();
					}
				});

		}
		else
		{
			CommonHelper.RunCoroutine(SetupSets(lot), () =>
			{

				onDone?.Invoke();
				CallOnObjectChange();
			});
		}
		
	}

	#endregion
}
