/*
 * Runs a 3D transform gizmo and a numeric input panel for one selected pair: a 3D model (`target`)
 * and its 2D counterpart (`target2D`), both read from Controls3DManager.handler. SetTarget must
 * run first. It caches the pair and builds a hidden helper object with a BoxCollider on the
 * "Additional" layer, which the drag coroutines turn into a large thin plane and raycast against
 * to turn mouse motion into world-space offsets. Text-field handlers apply typed position, size
 * and rotation values, while Start/Stop pairs run move, scale and rotate coroutines that loop each
 * frame. After each edit the 2D object is notified through SendMessage, an undo entry is recorded
 * through URChangePOPObj where furniture is involved, and the fields are refreshed through
 * UpdateStrings and matGui.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Controls3DGUI : MonoBehaviour {
	/// <summary>
	/// xPos and zPos show offsets from the current baseline rather than absolute coordinates, and
	/// yPos shows height; the size and rotation fields show absolute values.
	/// </summary>
	public InputField xPos, yPos, zPos, xRot, yRot, zRot, xSize, ySize, zSize;
	public CanvasGroup zRotCG;
	[Space(10)]
	public RectTransform xTr;
	/// <summary>
	/// xTr and zTr supply the axes along which move readouts are measured; the sizeDelta.x of
	/// xScale, yScale and zScale holds the live edge lengths used by the size fields and by
	/// DrawBounds.
	/// </summary>
	public RectTransform yTr, zTr, xScale, yScale, zScale, xRotation, yRotation, zRotation;
	public GameObject arrowsParent, GUIArrows;
	public Color highlightColor = Color.white;
	public Vector2 menuPadding = Vector2.zero;
	public MaterialGUI matGui;
	bool squareScale, drawBounds;
	/// <summary>
	/// startPosition is the 2D object's local position and is the baseline for the drag readouts;
	/// commonStartpos is the 3D model's local position, to which typed x/z offsets are added.
	/// </summary>
	Vector3 startPosition, commonStartpos;
	Bounds targetBounds;
	GameObject addGo, target2D, target;
	string targetTag = string.Empty;
	List<RectTransform> arrows;
	/// <summary>
	/// Maximum length of each snap ray cast in MoveObject.
	/// </summary>
	float snapSize = 0.1f;
	/// <summary>
	/// Set in Awake, so the most recently awakened instance is the one stored.
	/// </summary>
	static Controls3DGUI handler;

	void Awake () {
		handler = this;
	}

	/// <summary>
	/// Caches the current pair, resets the helper object and the fields, and gathers every Button
	/// under arrowsParent, inactive ones included, into arrows. It ends by calling Update so that
	/// bounds are drawn at once when drawBounds is on.
	/// </summary>
	public void SetTarget () {
		target2D = Controls3DManager.handler.target2D;
		target = Controls3DManager.handler.target;
		targetTag = target.tag;

		GUIArrows.SetActive (true);
		// The helper is created once and reused; OnDisable destroys it, and a destroyed Unity
		// object compares equal to null, so the next call creates it again.
		if (addGo == null) {
			addGo = new GameObject ("Additional3DGUI");
			addGo.AddComponent<BoxCollider> ();
			addGo.layer = LayerMask.NameToLayer ("Additional");
		}
		addGo.SetActive (false);

		// Parked disabled and far below the scene until a drag places it under an arrow.
		addGo.transform.position = -Vector3.up * 1000;
		UpdateStrings ();
		CheckObject ();
		arrows = new List<RectTransform> ();
		var toHide = arrowsParent.GetComponentsInChildren<Button> (true);
		for (int i = 0; i < toHide.Length; i++)
			arrows.Add (toHide [i].transform as RectTransform);
		Update ();
	}

	public void UpdateGUIElements () {
		if (target == null)
			return;
		// Moves the gizmo to the world position of the bounds center by rotating the local center
		// and adding the model position; for example, center (0,1,0) with identity rotation at
		// (2,0,0) gives (2,1,0).
		arrowsParent.transform.position = target.transform.rotation * targetBounds.center + target.transform.position;
	}

	public void Update () {
		// DrawBounds hands a new drawer to GLDrawer on every frame while this flag is on.
		if (drawBounds && target != null)
			DrawBounds (target.transform);
	}

	/// <summary>
	/// Recaptures both baselines, so x and z are shown as "0": later typed or dragged offsets are
	/// measured from this moment.
	/// </summary>
	public void UpdateStrings () {
		if (target == null || target2D == null)
			return;

		startPosition = target2D.transform.localPosition;
		commonStartpos = target.transform.localPosition;
		targetBounds = Controls3DManager.handler.targetBounds;
		FurnitureControl fc = CUtility.GetPOPObject (target2D) as FurnitureControl;

		xPos.text = "0";
		// Height comes from the furniture's overFloor value when the 2D object resolves to a
		// FurnitureControl, otherwise from its local y.
		yPos.text = FUtilities.FloatToString (fc != null ? fc.overFloor : target2D.transform.localPosition.y);
		zPos.text = "0";
		Vector3 scale = target2D.transform.localScale;
		// Roofs show the size of the 3D hierarchy's bounds instead of the 2D scale.
		if (targetTag == "3dRoof")
			scale = FUtilities.GetBoundsOfHierarchy (target).size;

		xSize.text = FUtilities.FloatToString (scale.x);
		ySize.text = FUtilities.FloatToString (scale.y);
		zSize.text = FUtilities.FloatToString (scale.z);
		// Rotation fields read the model's local Euler angles, which Unity reports in 0 to 360,
		// rounded to whole degrees.
		xRot.text = target.transform.localEulerAngles.x.ToString ("f0");
		yRot.text = target.transform.localEulerAngles.y.ToString ("f0");
		zRot.text = target.transform.localEulerAngles.z.ToString ("f0");
	}

	void CheckObject () {
	}

	/// <summary>
	/// Disabling the selectable keeps the highlight color in place, because the button no longer
	/// reacts to hover or press; StopColorButton restores white and re-enables it.
	/// </summary>
	public void ColorButton (Selectable _arr) {
		if (_arr == null || _arr.targetGraphic == null)
			return;
		_arr.targetGraphic.color = highlightColor;
		_arr.enabled = false;
	}

	/// <summary>
	/// Same as ColorButton for every Button under _g, inactive ones included, skipping any without
	/// a target graphic.
	/// </summary>
	public void ColorChildButtons (GameObject _g) {
		if (_g == null)
			return;
		var allButs = _g.GetComponentsInChildren<Button> (true);
		foreach (var a in allButs) {
			if (a.targetGraphic == null)
				continue;
			a.targetGraphic.color = highlightColor;
			a.enabled = false;
		}
	}

	public void StopColorChildButtons (GameObject _g) {
		if (_g == null)
			return;
		var allButs = _g.GetComponentsInChildren<Button> (true);
		foreach (var a in allButs) {
			if (a.targetGraphic == null)
				continue;
			a.targetGraphic.color = Color.white;
			a.enabled = true;
		}
	}

	public void StopColorButton (Selectable _arr) {
		if (_arr == null || _arr.targetGraphic == null)
			return;
		_arr.targetGraphic.color = Color.white;
		_arr.enabled = true;
	}



	void OnDisable () {
		// The helper is destroyed here; arrowsParent is null-checked but GUIArrows is not.
		Destroy (addGo);
		if (arrowsParent != null)
			arrowsParent.SetActive (false);
		GUIArrows.SetActive (false);
	}

	/// <summary>
	/// Reads the 2D object from the manager rather than the cached field. InitURState before any
	/// change and CheckAddUR at the end bracket the edit for undo.
	/// </summary>
	public void OnUpdateSize () {
		GameObject o = Controls3DManager.handler.target2D;

		float x = 0, y = 0, z = 0;
		POPObject po = o.GetComponent<POPObject>();
		if (po != null) {
			po.InitURState();
		}
		// Nothing is resized unless all three fields parse, but bounds and fields are still
		// refreshed below.
		if (FUtilities.TryStringToFloat (xSize.text, out x) && 
			FUtilities.TryStringToFloat (ySize.text, out y) &&
			FUtilities.TryStringToFloat (zSize.text, out z)) {
			// Each value is limited to 0 to 1000 before use.
			x = Mathf.Clamp (x, 0, 1000);
			y = Mathf.Clamp (y, 0, 1000);
			z = Mathf.Clamp (z, 0, 1000);
			if (targetTag == "3dRoof")
				o.SendMessage ("SetupSize", new Vector3 (x, y, z), SendMessageOptions.DontRequireReceiver);
			else {
				// Scale is written and Update3DScaleSimple sent only when a component actually
				// differs; typing 2.5 into x with scale (1,1,1) gives (2.5,1,1).
				if (x != o.transform.localScale.x ||
					y != o.transform.localScale.y ||
					z != o.transform.localScale.z) {
					o.transform.localScale = new Vector3 (x, y, z);
					o.SendMessage ("Update3DScaleSimple", SendMessageOptions.DontRequireReceiver);
				}
			}
		}
		startPosition = o.transform.localPosition;

		Controls3DManager.handler.UpdateTargetBounds ();

		// The fields are refreshed one frame later rather than here, so they read the object after
		// this frame's updates.
		StartCoroutine (UpdateAfterFrame ());
		if (po != null) {
			po.CheckAddUR();
		}
	}

    IEnumerator UpdateAfterFrame()
    {
		yield return null;
		matGui.UpdateOptionStrings();
		UpdateStrings();
	}

	/// <summary>
	/// Applies typed Euler angles as deltas from the model's current ones, rotating it about the
	/// manager's rotTarget position. Groups are re-parented for the 3D edit and un-parented
	/// afterwards.
	/// </summary>
	public void OnUpdateRotation()
	{
		GameObject o = Controls3DManager.handler.target2D;
		GameObject model = Controls3DManager.handler.target;

		POPObject po = CUtility.GetPOPObject(o);
		float x = 0, y = 0, z = 0;

		if (FUtilities.FloatTryParse(xRot.text, out x) &&
			FUtilities.FloatTryParse(yRot.text, out y) &&
			FUtilities.FloatTryParse(zRot.text, out z))
		{
			if (po != null && po is GroupControl)
			{
				(po as GroupControl).GoParent3D();
			}
            x = FUtilities.ClampFloat(x, 1);
            y = FUtilities.ClampFloat(y, 1);
            z = FUtilities.ClampFloat(z, 1);
			// All three deltas are taken before any rotation, so each later rotation uses model
			// axes already turned by the earlier ones. For example, current y 30 and typed 90 give
			// yD = 60.
			float xD = x - model.transform.localEulerAngles.x;
			float yD = y - model.transform.localEulerAngles.y;
			float zD = z - model.transform.localEulerAngles.z;
			// Only axes whose field is interactable are applied.
			if (xRot.interactable) {
				model.transform.RotateAround(Controls3DManager.handler.rotTarget.transform.localPosition, model.transform.right, xD);
				o.SendMessage("UpdateEulerFor3D");
			}
			if (yRot.interactable) {
				model.transform.RotateAround(Controls3DManager.handler.rotTarget.transform.localPosition, model.transform.up, yD);
				// A Y rotation also turns the 2D object by the same delta about its own up axis.
				o.transform.Rotate(o.transform.up, yD, Space.World);
				o.SendMessage("UpdateEulerFor3D");
			}
			if (zRot.interactable) {
				model.transform.RotateAround(Controls3DManager.handler.rotTarget.transform.localPosition, model.transform.forward, zD);
				o.SendMessage("UpdateEulerFor3D");
			}
			// Keeps the rotation gizmo aligned with the model.
			xRotation.transform.parent.rotation = model.transform.rotation;
			if (po != null && po is GroupControl)
			{
				(po as GroupControl).UnParent3D();
			}
		}

		// Refresh runs even when parsing failed, which rewrites the fields with the real angles.
		matGui.UpdateOptionStrings();

		UpdateStrings();
	}
	
	/// <summary>
	/// Both the "x" and "z" cases read both fields and build the destination in the 2D object's
	/// axes. For example, commonStartpos (1,0,1), right (1,0,0), forward (0,0,1), x=2, z=0 gives
	/// (3,0,1). The move is applied only if SpaceLimiter accepts it.
	/// </summary>
	public void OnUpdatePosition (string _axis) {
		if (target == null || target == null)
			return;
		float x = 0, y = 0, z = 0;

		switch (_axis) {
		case "x":
			if (FUtilities.TryStringToFloat (xPos.text, out x) &&
			    FUtilities.TryStringToFloat (zPos.text, out z)) {
				Vector3 dest = commonStartpos + target2D.transform.right * x + target2D.transform.forward * z;
				if (!SpaceLimiter.OutOfLimit(dest))
				{
					target.transform.localPosition = dest;
					target2D.SendMessage("Update2DFrom3D", SendMessageOptions.DontRequireReceiver);
				}
			}
			break;
		case "y":
			if (FUtilities.TryStringToFloat (yPos.text, out y)) {
				// Height goes to the 2D side by message and is stored in commonStartpos, so later
				// x/z edits keep the new height.
				target2D.SendMessage ("SetupOverFloor", y, SendMessageOptions.DontRequireReceiver);
				commonStartpos.y = y;
			}
			break;
		case "z":
			if (FUtilities.TryStringToFloat (xPos.text, out x) &&
			    FUtilities.TryStringToFloat (zPos.text, out z))
			{
				Vector3 dest = commonStartpos + target2D.transform.right * x + target2D.transform.forward * z;
				if (!SpaceLimiter.OutOfLimit(dest))
				{
					target.transform.localPosition = commonStartpos + target2D.transform.forward * z + target2D.transform.right * x;
					target2D.SendMessage("Update2DFrom3D", SendMessageOptions.DontRequireReceiver);
				}
			}
			break;
		}

		matGui.UpdateOptionStrings(); 
		startPosition = target2D.transform.localPosition;
	}


	/// <summary>
	/// Set by StartMove and cleared by StopMove; MoveObject exits its loop on the first frame after
	/// it clears, and a second StartMove is ignored while it is set.
	/// </summary>
	bool moving;
	public void StartMove (GameObject _arr) {
		if (_arr == null || moving)
			return;
		moving = true;
		StartCoroutine (MoveObject (_arr));
	}

	public void StopMove () {
		moving = false;
	}

	/// <summary>
	/// Drags the model along one gizmo axis, snaps it to nearby geometry, carries the other
	/// selected parts along, and records undo once the drag ends.
	/// </summary>
	IEnumerator MoveObject (GameObject _arrow) {
		// Bounds size is captured once, so the snap box keeps the starting dimensions for the
		// whole drag.
		Vector3 sizeBuffer = targetBounds.size;
		addGo.SetActive (true);
		// The helper becomes a 1000 by 1000 plane, thin in local y, aligned with the arrow's
		// parent and centered on the arrow, so mouse rays hit it at points along the drag.
		addGo.transform.rotation = _arrow.transform.parent.rotation;
		addGo.GetComponent<BoxCollider> ().size = new Vector3 (1000, 0.001f, 1000);
		addGo.transform.position = _arrow.transform.position;
		// Snap rays use the 3D mask without Ignore Raycast plus the SnapPoint layer; mouse rays
		// hit only the helper's layer.
		int m = FUtilities.RemoveLayersFromMask (URGui.mask3D, new int[] { LayerMask.NameToLayer("Ignore Raycast") });
		int maskSP = m | (1 << LayerMask.NameToLayer ("SnapPoint"));
		int maskAd = 1 << LayerMask.NameToLayer ("Additional");
		GameObject target = Controls3DManager.handler.target;
		GameObject target2D = Controls3DManager.handler.target2D;
		FurnitureControl fc = target2D.GetComponent<FurnitureControl> ();
		// Snapshot of the furniture state before the move, completed with UpdateNewState after
		// release.
		URChangePOPObj fm = new URChangePOPObj (fc);
		// The layers changed here are recorded and restored after the loop.
		Dictionary<GameObject, int> collidersMask = FurnitureControl.SetupIgnoreRaycastLayer (target);
		Vector3 bPoint = Vector3.zero;
		bool bPointSetuped = false;

        DI_CastRays = new Ray[14];
		// World-space bounds center, advanced by the projected mouse motion; the snap box is built
		// around it.
		Vector3 centerCastPosition = target.transform.TransformPoint (targetBounds.center);
		Vector3 direction = Vector3.up;
		Vector3 addDir1 = Vector3.forward;
		Vector3 addDir2 = Vector3.right;
		// For a mirrored x scale the transformed center lands on the other side. Adding 2·center.x
		// along right moves it back: center.x 0.5 at scale -1 maps to -0.5, and the shift gives
		// +0.5.
		if (target.transform.localScale.x < 0) {
			centerCastPosition += 2 * targetBounds.center.x * target.transform.right;
		}
		RectTransform rt = _arrow.transform.parent as RectTransform;
		// The axis comes from the letter in the arrow parent's name, checked as X, then Z, then Y.
		// direction is half the box extent along the arrow, and addDir1 and addDir2 are half
		// extents on the other two axes. Without a letter, unit vectors are kept.
		if (rt.name.Contains ("X")) {
			direction = _arrow.transform.up * sizeBuffer.x * 0.5f;
			addDir1 = _arrow.transform.right * sizeBuffer.z * 0.5f;
			addDir2 = _arrow.transform.forward * sizeBuffer.y * 0.5f;
		} else if (rt.name.Contains ("Z")) {
			direction = _arrow.transform.up * sizeBuffer.z * 0.5f;
			addDir1 = _arrow.transform.right * sizeBuffer.x * 0.5f;
			addDir2 = _arrow.transform.forward * sizeBuffer.y * 0.5f;
		} else if (rt.name.Contains ("Y")) {
			direction = _arrow.transform.up * sizeBuffer.y * 0.5f;
			addDir1 = _arrow.transform.right * sizeBuffer.x * 0.5f;
			addDir2 = _arrow.transform.forward * sizeBuffer.z * 0.5f;
		}

		List<POPObjectPart> saveMSGoses = new List<POPObjectPart> ();
		List<URChangePOPObj> fmvs = new List<URChangePOPObj> ();
		// In a multiselection, a before-state is taken for each selected part whose 2D reference
		// is furniture. fmvs follows that order, and the post-loop code relies on it through
		// fIndex.
		if (MultiselectManager.HasSelected3D) {
			saveMSGoses.AddRange (MultiselectManager.selectedObjectsList3D);
		
			for (int i = 0; i < saveMSGoses.Count; i++) {
				Reference22D rm = saveMSGoses [i].GetComponent<Reference22D> ();
				if (rm != null && rm.object2D != null) {
					FurnitureControl fCon = rm.pobj as FurnitureControl;
					if (fCon != null) {
						fmvs.Add (new URChangePOPObj (fCon));
					}
				}
			}
		}

		// The first helper hit sets bPoint. Each later hit moves the center by the mouse delta
		// projected onto direction, so sideways motion is ignored: with direction along x, a delta
		// of (0.3,0,0.2) moves it 0.3.
		while (moving) {
			yield return null;
			RaycastHit rh;
			if (Physics.Raycast (Camera.main.ScreenPointToRay (InputVCR.handler.mousePosition), out rh, 1000, maskAd)) {
				if (!bPointSetuped) {
					bPoint = rh.point;
					bPointSetuped = true;
				} else {
                    Vector3 nPoint = rh.point;
					Vector3 NormSnapPoint = Vector3.zero;
					centerCastPosition += Vector3.Project (nPoint - bPoint, direction);
					bool needNormSnaping = false;
					// Holding Control skips snapping.
					if (!HotKeysManager.ControlDown) {
						// Rays leave from both face centers, the middles of the face edges along
						// addDir1 and the face corners, each pointing outward along the arrow
						// axis.
						DI_CastRays [0] = new Ray (centerCastPosition + direction, direction);
						DI_CastRays [1] = new Ray (centerCastPosition - direction, -direction);
		
						DI_CastRays [2] = new Ray (centerCastPosition + direction - addDir1, direction);
						DI_CastRays [3] = new Ray (centerCastPosition + direction + addDir1, direction);
						DI_CastRays [4] = new Ray (centerCastPosition - direction - addDir1, -direction);
						DI_CastRays [5] = new Ray (centerCastPosition - direction + addDir1, -direction);
		
						DI_CastRays [6] = new Ray (centerCastPosition + direction - addDir1 + addDir2, direction);
						DI_CastRays [7] = new Ray (centerCastPosition + direction + addDir1 + addDir2, direction);
						DI_CastRays [8] = new Ray (centerCastPosition - direction - addDir1 + addDir2, -direction);
						DI_CastRays [9] = new Ray (centerCastPosition - direction + addDir1 + addDir2, -direction);
		
						DI_CastRays [10] = new Ray (centerCastPosition + direction - addDir1 - addDir2, direction);
						DI_CastRays [11] = new Ray (centerCastPosition + direction + addDir1 - addDir2, direction);
						DI_CastRays [12] = new Ray (centerCastPosition - direction - addDir1 - addDir2, -direction);
						DI_CastRays [13] = new Ray (centerCastPosition - direction + addDir1 - addDir2, -direction);
		
						for (int i = 0; i < DI_CastRays.Length; ++i) {
							if (Physics.Raycast (DI_CastRays [i], out rh, snapSize, maskSP)) {
								// Offsetting the hit by the ray's origin offset places the center
								// so that this origin lands on the hit. A hit 0.05 ahead of ray 0
								// shifts the center 0.05 along direction. The first ray that hits
								// wins.
								NormSnapPoint = rh.point - (DI_CastRays [i].origin - centerCastPosition);
								needNormSnaping = true;
								break;
							}
						}
					}

					// The previous position gives the frame delta applied to the other selected
					// parts.
					Vector3 by = target.transform.localPosition;

					// centerCastPosition is never replaced by the snapped point, so snapping does
					// not build up and the drag keeps following the mouse.
					if (!needNormSnaping) {
						// The chosen point is converted into the model's local space, the local
						// bounds center is subtracted, and the result is converted back, so the
						// bounds center ends on the point.
						target.transform.localPosition = target.transform.TransformPoint(target.transform.InverseTransformPoint(centerCastPosition) - targetBounds.center);
					} else {
						target.transform.localPosition = target.transform.TransformPoint(target.transform.InverseTransformPoint(NormSnapPoint) - targetBounds.center);
					}

					// Reverses the mirrored-scale shift applied to the center earlier.
					if (target.transform.localScale.x < 0) {
						target.transform.localPosition -= 2 * targetBounds.center.x * target.transform.right;
					}

					// Other selected parts are moved by the same delta, in world space, only when
					// more than one part is selected.
					if (saveMSGoses.Count > 1) {
						for (int i = 0; i < saveMSGoses.Count; i++) {
							if (saveMSGoses [i].gameObject != target) {
								Vector3 delt = target.transform.localPosition - by;
								POPObjectPart ps = saveMSGoses [i];
								ps.transform.position += delt;
							}
						}
					}

					// Moving the baseline keeps each frame's projection incremental.
					bPoint = nPoint;

					arrowsParent.transform.position = target.transform.rotation * targetBounds.center + target.transform.position;
					Vector3 movedVector = target.transform.localPosition - startPosition;

					// The projection onto an axis is either parallel (angle 0) or opposite (angle
					// 180) to it, so the sign of the cosine gives the direction and the magnitude
					// gives the distance.
					xPos.text = (Vector3.Project (movedVector, xTr.right).magnitude * 
						Mathf.Sign (Mathf.Cos (Vector3.Angle (Vector3.Project (movedVector, xTr.right), xTr.right)))).ToString ("0.##");
                    yPos.text = target.transform.localPosition.y.ToString ("0.##");
					zPos.text = (Vector3.Project (movedVector, zTr.right).magnitude * 
						Mathf.Sign (Mathf.Cos (Vector3.Angle (Vector3.Project (movedVector, zTr.right), zTr.right)))).ToString ("0.##");

				}
			}
		}

		

		// After release, in a multiselection each referenced 2D object is synced and given its
		// world y as floor height, and every furniture snapshot joins one combined undo entry.
		if (saveMSGoses.Count > 1) {
            List<ICommand> urs = new List<ICommand>();
            int fIndex = 0;
            for (int i = 0; i < saveMSGoses.Count; i++) {
				Reference22D rm = saveMSGoses [i].GetComponent<Reference22D> ();
				if (rm != null && rm.object2D != null) {
					rm.object2D.SendMessage ("Update2DFrom3D", SendMessageOptions.DontRequireReceiver);
					rm.object2D.SendMessage ("SetupOverFloor", rm.object2D.transform.position.y, SendMessageOptions.DontRequireReceiver);

					if (rm.pobj as FurnitureControl != null) {
						fmvs[fIndex].UpdateNewState();
						urs.Add(fmvs[fIndex]);
						fIndex++;
					}
				}
			}
			if (urs.Count > 0)
			{
                UndoRedo.InsertIntoUndoRedo(new URList(urs.ToArray()) { sType = UndoRedoStateType.b2d3d });
            }
		} else {
			// With a single object only the target is synced, and undo is recorded only for
			// furniture.
			target2D.SendMessage ("Update2DFrom3D", SendMessageOptions.DontRequireReceiver);
			target2D.SendMessage ("SetupOverFloor", target2D.transform.localPosition.y, SendMessageOptions.DontRequireReceiver);
			if (fc != null) {
				fm.UpdateNewState ();
				UndoRedo.InsertIntoUndoRedo (fm);
			}
		}

		addGo.SetActive (false);
		UpdateStrings ();
		matGui.UpdateOptionStrings ();
		// Layers are restored only if SetupIgnoreRaycastLayer returned a dictionary.
		if (collidersMask != null)
			FurnitureControl.RestoreLayers (collidersMask);
	}

	/// <summary>
	/// Turning bounds on also aligns the scale gizmo with the model.
	/// </summary>
	public void OnDrawBounds (bool _b) {
		drawBounds = _b;
		if (_b)
			xScale.transform.parent.eulerAngles = target.transform.eulerAngles;
	}

	/// <summary>
	/// Guards against a second ScaleObject; the scale loop itself ends when mouse button 0 is
	/// released, not when this flag clears.
	/// </summary>
	bool scaling;
	public void StartScale (GameObject _arr) {
		if (_arr == null || scaling)
			return;
		scaling = true;
		StartCoroutine (ScaleObject (_arr));
	}

	public void StopScale () {
		scaling = false;
		target2D.SendMessage ("Update2DFrom3D", SendMessageOptions.DontRequireReceiver);
	}


    /// <summary>
    /// Turns every active MeshCollider under go on or off.
    /// </summary>
    void SwitchStateOffColliders(GameObject go, bool en)
    {
        var mcs = go.GetComponentsInChildren<MeshCollider>();
        foreach (var mc in mcs)
        {
            mc.enabled = en;
        }
    }
	/// <summary>
	/// Scales the model along one axis by dragging, keeping the far face in place, then syncs the
	/// 2D scale and records undo.
	/// </summary>
	IEnumerator ScaleObject (GameObject _arr) {
		FurnitureControl fc = target2D.GetComponent<FurnitureControl>();
		URChangePOPObj furCh = new URChangePOPObj (fc);
		Vector3 startpos = target.transform.localPosition;
		Vector3 direction = Vector3.one;

		RectTransform par = _arr.transform.parent as RectTransform;
		direction = _arr.transform.up;

		addGo.SetActive (true);
		addGo.transform.position = _arr.transform.position;
		addGo.GetComponent<BoxCollider> ().size = new Vector3 (1000, 0.001f, 1000);
		// The plane's forward is the arrow axis and its thin local y faces the camera, so mouse
		// rays meet a plane containing the drag axis.
		addGo.transform.rotation = Quaternion.LookRotation (direction, (Camera.main.transform.position - target.transform.position).normalized);

		Vector3 bPoint = Vector3.zero;
		Vector3 arrowsStartPos = arrowsParent.transform.position;
		bool bPointSetuped = false;
		float rbScale = 1;
		float borderScale = 1;
		// Global UI and the model's mesh colliders stay off for the drag and are restored at the
		// end.
		GLobalUI.enableGlobalUI = false;
        SwitchStateOffColliders(target, false);
		while (InputVCR.handler.GetMouseButton(0)) {
			yield return null;
			RaycastHit rh;
			if (Physics.Raycast (Camera.main.ScreenPointToRay (InputVCR.handler.mousePosition), out rh, 1000, 1 << LayerMask.NameToLayer ("Additional"))) {
				// On the first hit the starting scale and bounds size of the chosen axis become
				// the reference for all later frames.
				if (!bPointSetuped) {
					bPoint = rh.point;
					if (par.name.Contains("X"))
					{
						rbScale = target.transform.localScale.x;
						borderScale = targetBounds.size.x;
					}
					else if (par.name.Contains("Y"))
					{
						rbScale = target.transform.localScale.y;
						borderScale = targetBounds.size.y;
					}
					else if (par.name.Contains("Z"))
					{
						rbScale = target.transform.localScale.z;
						borderScale = targetBounds.size.z;
					}
					bPointSetuped = true;
				} else {
					Vector3 nPoint = rh.point;
					// zn is +1 when the drag runs along the arrow and -1 against it.
					float zn = Mathf.Sign (Mathf.Cos (Vector3.Angle (direction, Vector3.Project (nPoint - bPoint, direction))));
					float mag = Vector3.Project (nPoint - bPoint, direction).magnitude;
					// New scale = (size + signed drag) / size × start scale: size 2, scale 1 and a
					// drag of +0.5 give 1.25, and the edge rect becomes 2.5.
					float mlp = (borderScale + (mag * zn)) / borderScale * rbScale;
					if (squareScale) {
						// squareScale writes half the factor to x and the full factor to z,
						// leaving y unchanged.
						target.transform.localScale = new Vector3 (mlp * 0.5f, target.transform.localScale.y, mlp);
					} else {
                        if (par.name.Contains ("X")) {
							target.transform.localScale = new Vector3 (mlp, target.transform.localScale.y, target.transform.localScale.z);
							xScale.sizeDelta = new Vector2 (borderScale + (mag * zn), xScale.sizeDelta.y);
							
						} else if (par.name.Contains ("Y")) {
							target.transform.localScale = new Vector3 (target.transform.localScale.x, mlp, target.transform.localScale.z);
							yScale.sizeDelta = new Vector2 (borderScale + (mag * zn), yScale.sizeDelta.y);
						} else if (par.name.Contains ("Z")) {
							target.transform.localScale = new Vector3 (target.transform.localScale.x, target.transform.localScale.y, mlp);
							zScale.sizeDelta = new Vector2 (borderScale + (mag * zn), zScale.sizeDelta.y);
						}
						// Shifting by half the drag keeps the opposite face in place; the
						// subtracted term corrects for a bounds center off the pivot in proportion
						// to the growth. With a centered box and +0.5, the model moves 0.25.
						target.transform.localPosition = startpos + direction * zn * mag * 0.5f - Vector3.Project(target.transform.rotation*targetBounds.center, direction) * (mag * zn/ borderScale);
					}
                    arrowsParent.transform.position = arrowsStartPos + direction * zn * mag * 0.5f;
				}
			}
			// Size fields follow the edge rects every frame, even when the ray misses.
			xSize.text = xScale.sizeDelta.x.ToString ("0.##");
			ySize.text = yScale.sizeDelta.x.ToString ("0.##");
			zSize.text = zScale.sizeDelta.x.ToString ("0.##");
		}
		// Final scale is limited to 0.001 to 100 on each axis.
		target.transform.localScale = FUtilities.ClampVector (target.transform.localScale,
		                              new Vector3 (0.001f, 0.001f, 0.001f), new Vector3 (100, 100, 100));
		GLobalUI.enableGlobalUI = true;
		if (fc != null) {
			// A plain lot's 2D scale is the 3D scale times the lot size per axis; composite lots
			// take the hierarchy's bounds size and update their composite size after undo is
			// recorded.
			if (!fc.lot.isComposite) {
				target2D.transform.localScale = new Vector3 (target.transform.localScale.x * fc.lot.size.x, target.transform.localScale.y * fc.lot.size.y, target.transform.localScale.z * fc.lot.size.z);
			} else {
				Bounds bounds = FUtilities.GetBoundsOfHierarchy(target);
                Debug.Log(string.Format("bb {0}, t.size {1}, t2d.size {2}", bounds.size, target.transform.localScale, target2D.transform.localScale));
                target2D.transform.localScale = bounds.size;
			}

			furCh.UpdateNewState ();
			UndoRedo.InsertIntoUndoRedo (furCh);
			if (fc.lot.isComposite)
				fc.UpdateCompositeSize ();
		}
		UpdateStrings();
		matGui.UpdateOptionStrings ();
		addGo.SetActive (false);
        SwitchStateOffColliders(target, true);
	}



	/// <summary>
	/// Hands GLDrawer a closure that draws the box around arrowsParent with _t's axes and edge
	/// lengths taken from the three scale rects.
	/// </summary>
	void DrawBounds (Transform _t) {
		GLDrawer.AddDrawer (new System.Action (() => {
			if (tag == null || _t == null)
				return;

			// v1 to v4 are the bottom corners and v6 to v9 the top corners, in the same order.
			Vector3 v1 = arrowsParent.transform.position + (-_t.right * xScale.sizeDelta.x - _t.forward * zScale.sizeDelta.x - _t.up * yScale.sizeDelta.x) * 0.5f;
			Vector3 v2 = arrowsParent.transform.position + (-_t.right * xScale.sizeDelta.x + _t.forward * zScale.sizeDelta.x - _t.up * yScale.sizeDelta.x) * 0.5f;
			Vector3 v3 = arrowsParent.transform.position + (_t.right * xScale.sizeDelta.x + _t.forward * zScale.sizeDelta.x - _t.up * yScale.sizeDelta.x) * 0.5f;
			Vector3 v4 = arrowsParent.transform.position + (_t.right * xScale.sizeDelta.x - _t.forward * zScale.sizeDelta.x - _t.up * yScale.sizeDelta.x) * 0.5f;

			Vector3 v6 = arrowsParent.transform.position + (-_t.right * xScale.sizeDelta.x - _t.forward * zScale.sizeDelta.x + _t.up * yScale.sizeDelta.x) * 0.5f;
			Vector3 v7 = arrowsParent.transform.position + (-_t.right * xScale.sizeDelta.x + _t.forward * zScale.sizeDelta.x + _t.up * yScale.sizeDelta.x) * 0.5f;
			Vector3 v8 = arrowsParent.transform.position + (_t.right * xScale.sizeDelta.x + _t.forward * zScale.sizeDelta.x + _t.up * yScale.sizeDelta.x) * 0.5f;
			Vector3 v9 = arrowsParent.transform.position + (_t.right * xScale.sizeDelta.x - _t.forward * zScale.sizeDelta.x + _t.up * yScale.sizeDelta.x) * 0.5f;

			// GL.LINES joins vertices in pairs, so each corner is repeated to close both rings,
			// and four more pairs join them vertically.
			GL.Begin (GL.LINES);
			GL.Color (UGlobalParameters.handler.selectedColor);
			GL.Vertex (v1);
			GL.Vertex (v2);
			GL.Vertex (v2);
			GL.Vertex (v3);
			GL.Vertex (v3);
			GL.Vertex (v4);
			GL.Vertex (v4);
			GL.Vertex (v1);

			GL.Vertex (v6);
			GL.Vertex (v7);
			GL.Vertex (v7);
			GL.Vertex (v8);
			GL.Vertex (v8);
			GL.Vertex (v9);
			GL.Vertex (v9);
			GL.Vertex (v6);

			GL.Vertex (v1);
			GL.Vertex (v6);

			GL.Vertex (v2);
			GL.Vertex (v7);

			GL.Vertex (v3);
			GL.Vertex (v8);

			GL.Vertex (v4);
			GL.Vertex (v9);
			GL.End ();
		}));
	}


	/// <summary>
	/// Set by StartRotate and cleared by StopRotate; RotateObject ends its loop once it clears.
	/// </summary>
	bool rotating;
	public void StartRotate (GameObject _arr) {
		if (_arr == null || rotating)
			return;
		rotating = true;
		StartCoroutine (RotateObject (_arr));
	}


    /// <summary>
    /// Fourteen snap rays, allocated again at the start of each MoveObject.
    /// </summary>
    private Ray[] DI_CastRays;

    public void StopRotate () {
		rotating = false;
	}


	/// <summary>
	/// Rotates the model about one of its starting axes by dragging, then syncs the 2D side and
	/// records undo.
	/// </summary>
	IEnumerator RotateObject (GameObject _arr) {
		FurnitureControl fc = target2D.GetComponent<FurnitureControl>();
		URChangePOPObj furCh = new URChangePOPObj (fc);

		addGo.SetActive (true);
		addGo.transform.position = _arr.transform.position;
		// The helper is thin in local z and faces along the rotation axis, so the mouse moves on a
		// plane perpendicular to that axis.
		addGo.GetComponent<BoxCollider> ().size = new Vector3 (1000, 1000, 0);
		Vector3 iPoint = Vector3.zero;
		bool bPointSetuped = false;
		Vector3 tF = target.transform.forward;
		Vector3 tR = target.transform.right;
		Vector3 tU = target.transform.up;
		Vector3 axisDirection = Vector3.one;

		RectTransform par = _arr.transform.parent as RectTransform;
        Camera c = CCamera.current;

        // X and Z drags end at once when their field is not interactable; Y has no such check.
        if (par.name.Contains ("X")) {
			if (!xRot.interactable)
				yield break;
			// Crossing the camera direction with the axis gives the in-plane direction whose
			// motion is turned into angle.
			axisDirection = Vector3.Cross ((c.transform.position - target.transform.position), tR).normalized;
			addGo.transform.rotation = Quaternion.LookRotation (tR, tU);
		} else if (par.name.Contains ("Y")) {
			axisDirection = Vector3.Cross ((c.transform.position - target.transform.position), tU).normalized;
			addGo.transform.rotation = Quaternion.LookRotation (tU, tF);
		} else if (par.name.Contains ("Z")) {
			if (!zRot.interactable)
				yield break;
			axisDirection = Vector3.Cross ((c.transform.position - target.transform.position), tF).normalized;
			addGo.transform.rotation = Quaternion.LookRotation (tF, tU);
		}
		// Each frame starts again from this rotation and applies the full angle since the press,
		// so angles do not add up from frame to frame.
		Quaternion bQ = target.transform.rotation;

		GLobalUI.enableGlobalUI = false;
		while (rotating) {
			yield return null;
			RaycastHit rh;
			if (Physics.Raycast (Camera.main.ScreenPointToRay (InputVCR.handler.mousePosition), out rh, 1000, 1 << LayerMask.NameToLayer ("Additional"))) {
				if (!bPointSetuped) {
					iPoint = rh.point;
					bPointSetuped = true;
				} else {
					Vector3 cPoint = Vector3.Project (rh.point - iPoint, axisDirection);
					// One world unit of motion is one radian: 0.5 units along axisDirection give
					// about -28.6 degrees.
					float angle = -cPoint.magnitude * Mathf.Sign (Vector3.Dot (cPoint, axisDirection)) * Mathf.Rad2Deg;
					if (angle != 0) {
						target.transform.rotation = bQ;
						if (par.name.Contains ("X")) {
							target.transform.Rotate (tR, angle, Space.World);
						} else if (par.name.Contains ("Y")) {
							target.transform.Rotate (tU, angle, Space.World);
						} else if (par.name.Contains ("Z")) {
							target.transform.Rotate (tF, angle, Space.World);
						}
						UpdateStrings ();
						xRotation.transform.parent.rotation = target.transform.rotation;
						arrowsParent.transform.position = target.transform.rotation * targetBounds.center + target.transform.position;
					}
				}
			}
		}
		// After release the rotation is pushed to the 2D object and undo is recorded for
		// furniture.
		matGui.UpdateOptionStrings ();
		target2D.SendMessage ("UpdateEulerFor3D");
		target2D.SendMessage ("Update2DFrom3D", SendMessageOptions.DontRequireReceiver);
		if (fc != null) {
			furCh.UpdateNewState ();
			UndoRedo.InsertIntoUndoRedo (furCh);
		}
		addGo.SetActive (false);
		GLobalUI.enableGlobalUI = true;
	}

}
