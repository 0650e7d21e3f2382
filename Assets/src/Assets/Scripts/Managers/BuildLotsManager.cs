/*
 * Builds a preview GameObject for a catalog lot as a coroutine and hands it to a callback. A
 * branch chosen by the lot's kind and modifiers does the building: composite furniture, a platband
 * profile, a door or window installed into a loaded flat project, a door pattern, a wall, a
 * parametric hole, plinths, a scene-initialised lot or a plainly loaded asset. Shared steps follow
 * in order: real shaders, dropping mesh-less results, an optional platband frame, material sets,
 * two-sided duplication or mirroring, and final placement. Branches switch off later steps through
 * four local flags, and the shown failure paths pass null to the callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class BuildLotsManager
{
	/// <summary>
	/// Must be driven as a coroutine, either started or yielded from another one. The result
	/// arrives only through the callback, and position and rotation are applied to it only at the
	/// very end.
	/// </summary>
	public static IEnumerator BuildLot(Lot currLot, Vector3 position, Quaternion rotation, System.Action<GameObject> callback, bool ignoreTwoSidedPreview = false, string uriProject = null, bool selectAfterCreate = true)
	{
		GameObject currGO = null;
		int platbandType = 0;
		// A missing or non-numeric PlatbandType falls back to 0; the value is used by the platband
		// branch and by the AddPlatband step.
		if (!int.TryParse(currLot.Get2DModifierValue("PlatbandType"), out platbandType))
		{
			platbandType = 0;
		}
		// An empty or missing value for either modifier just skips the branch that depends on it.
		string patternData = currLot.Get2DModifierValue("DoorPattern");
		string parametricHole = currLot.Get2DModifierValue("ParametricHole");
		// The branches below may clear or set these flags to disable the shader, set, mirror and
		// two-sided steps after the build.
		bool setupRealShadersAfterBuildLot = true;
		bool ignoreMirrorCondition = false;
		bool skipSetupSets = false;
		if (currLot.isComposite)
		{
			// A temporary host carries the FurnitureControl; its scale is set to the lot size
			// before the 2D modifiers are applied to it.
			FurnitureControl fc = new GameObject("temp").AddComponent<FurnitureControl>();
			fc.lot = currLot;
			fc.transform.localScale = currLot.size;
			fc.tag = "furniture";
			fc.lot.ApplyModifiers2D(fc.gameObject);
			yield return fc.SetupSets(currLot);

			yield return fc.PrepareToInstantiateCompositeObject();

			yield return fc.InstanceGO(Vector3.zero);

			// Polls once per frame with no timeout, so a composite that never reports loaded keeps
			// this coroutine waiting.
			while (!fc.loaded)
			{
				yield return null;
			}
			currGO = fc.instanceGO;

			if (currGO == null)
			{
				Debug.LogError("Error build composite object!");
				if (callback != null) callback(null);
				yield break;
			}
		}
		else if (currLot.type == CatalogType.Platband && currLot.HasModifier("PlatbandProfile"))
		{
			// Three points, (-0.15,0,0), (-0.15,0.11,0) and (0,0.11,0), give a fixed 0.15 by 0.11
			// corner line for the profile.
			List<Vector3> curve = new List<Vector3>();
			curve.Add(-Vector3.right * 0.15f);
			curve.Add(-Vector3.right * 0.15f + Vector3.up * 0.11f);
			curve.Add(Vector3.up * 0.11f);
			string profile = currLot.Get2DModifierValue("PlatbandProfile");
			// The profile string is passed by ref, so the call may change it.
			currGO = PlatbandManager.CreateDefaultPlatband(curve, Vector3.zero, Vector3.forward, platbandType, false, ref profile);
			// An existing MaterialSetter is reused; otherwise one is added with an empty list and
			// a click hint, then a conf for material slot 0 is appended.
			MaterialSetter ms = currGO.GetComponent<MaterialSetter>();
			if (ms == null)
			{
				ms = currGO.AddComponent<MaterialSetter>();
				ms.confs = new List<MeshMatConfig>();
				currGO.AddComponent<ShowHintClickMe>();
			}
			MeshMatConfig mmc = new MeshMatConfig();
			mmc.caption = LanguageManager.GetTranslateWord("90_colplatband");
			mmc.id = "platband";
			mmc.subId = "platband";
			mmc.matIndx = 0;
			mmc.mr = currGO.GetComponent<Renderer>() as MeshRenderer;
			mmc.typeOfMat = MaterialType.WallBeton;
			ms.confs.Add(mmc);
		}
		else
		{
			// Door preview inside a project: the project is loaded, and the first wall whose
			// b_installationWall option is true receives the door.
			if (currLot.type == CatalogType.Doors && !string.IsNullOrEmpty(uriProject))
			{
				SimpleFlatBuilder doorFlat = new SimpleFlatBuilder();
				yield return doorFlat.Init(uriProject);

				UFWallsPlan wallForInstalation = null;
				foreach (UFWallsPlan w in doorFlat.CurrentProject.Flat.currentFloor.walls)
				{
					if (w.GetOption("b_installationWall", false))
					{
						wallForInstalation = w;
						break;
					}
				}
				if (wallForInstalation == null)
				{
					Debug.LogError("Could not find a wall to install the door on.");
					if (callback != null) callback(null);
					yield break;
				}

				bool flip = currLot.HasModifier("FlipOnPreview");
                // The first door starts at the wall centre.
                UFDoor door1 = HoleManager.CreateDoor(currLot, wallForInstalation.Center, wallForInstalation, selectAfterCreate);

				float overFloor;
				// A missing or unparsable SetupBeginOverfloor means the door sits at height 0.
				if (!FUtilities.FloatTryParse(currLot.Get2DModifierValue("SetupBeginOverfloor"), out overFloor))
				{
					overFloor = 0.0f;
				}
				door1.SetupOverFloor(overFloor);

				if (flip)
				{
					door1.ChangeOpenDir();
				}

				// The 3D build has to run here, because door1.instanceGO is read only after it.
				yield return doorFlat.Build3D();

				door1.ForceClose();

				yield return null;

				DoorRootChanger drc = door1.instanceGO.GetComponent<DoorRootChanger>();

				UFDoor door2 = null;

				if (!currLot.HasModifier("OneSidePreview"))
				{
					// A temporary group holds the door, its root and its border so their combined
					// bounds can be measured. The door and root are put back under the original
					// parent before the group is destroyed.
					GameObject doorGroup = new GameObject("temp");

					doorGroup.transform.position = door1.instanceGO.transform.position;
					doorGroup.transform.rotation = door1.instanceGO.transform.rotation;
					doorGroup.transform.parent = door1.instanceGO.transform.parent;

					door1.instanceGO.transform.parent = doorGroup.transform;
					if (drc != null && drc.root != null)
					{
						drc.root.transform.parent = doorGroup.transform;
					}
					if (door1.holeBorder != null)
					{
						door1.holeBorder.transform.SetParent(doorGroup.transform);
					}

					Bounds bbDoor = FUtilities.GetBoundsOfHierarchy(doorGroup);

					door1.instanceGO.transform.parent = doorGroup.transform.parent;
					if (drc != null && drc.root != null)
					{
						drc.root.transform.parent = doorGroup.transform.parent;
					}
					Object.Destroy(doorGroup);
					yield return null;

					door1.myFloor.Hide(false, true, true);
					yield return null;

					// The two door centres sit either side of the wall centre along the wall's
					// right axis. For a 0.9 wide door the offset is 0.45 + 0.075 = 0.525, leaving
					// 1.05 between centres and 0.15 between the door edges.
					Vector3 addPos1 = wallForInstalation.Center - (bbDoor.size.x * 0.5f + 0.075f) * wallForInstalation.transform.right;
					Vector3 addPos2 = wallForInstalation.Center + (bbDoor.size.x * 0.5f + 0.075f) * wallForInstalation.transform.right;

					// Moves the first door to the left position and rebuilds its vertices.
					door1.CalculateStartDist(addPos1);
					door1.CalculateVerts();

					door2 = HoleManager.CreateDoor(currLot, addPos2, wallForInstalation, selectAfterCreate);
					door2.SetupOverFloor(overFloor);

					// door1 is flipped only when flip is set and door2 only when it is not, so the
					// two doors always open in opposite directions.
					if (!flip)
					{
						door2.ChangeOpenDir();
					}

					// A second 3D build creates geometry for door2.
					yield return doorFlat.Build3D();
				}

				door1.ForceClose();
				if (door2 != null)
				{
					door2.ForceClose();
				}
				yield return null;

				// Borders go under their door so they move with it.
				if (door1.holeBorder != null)
				{
					door1.holeBorder.transform.SetParent(door1.instanceGO.transform);
				}
				if (door2 != null && door2.holeBorder != null)
				{
					door2.holeBorder.transform.SetParent(door2.instanceGO.transform);
				}
				

				// With one door the list holds door1 twice, so the bounds are door1's alone.
				Bounds bb = FUtilities.GetTrullyBoundsOfGameObjects(new List<GameObject> { door1.instanceGO, door2 != null ? door2.instanceGO : door1.instanceGO});
				// The new root sits at the centre of the doors' bounds, and the doors, their roots
				// and borders are parented to it.
				currGO = new GameObject("HoleObjectRoot");
				currGO.transform.position = bb.center;
				door1.instanceGO.transform.SetParent(currGO.transform);
				drc = door1.instanceGO.GetComponent<DoorRootChanger>();
				if (drc != null && drc.root != null)
				{
					drc.root.transform.SetParent(currGO.transform);
				}
				if(door2 != null)
				{
					door2.instanceGO.transform.SetParent(currGO.transform);
					// Only the two-door case places the root under the floor's 3D root.
					currGO.transform.SetParent(door1.myFloor.root3DObject.transform);

					drc = door2.instanceGO.GetComponent<DoorRootChanger>();
					if (drc != null && drc.root != null)
					{
						drc.root.transform.SetParent(currGO.transform);
					}

					if (door2.holeBorder != null)
					{
						door2.holeBorder.transform.SetParent(currGO.transform);
					}
				}

				// Shifts the floor root in world space by the negative of the root's local
				// position. It then turns the floor root about the root's position by the unsigned
				// angle (0 to 180 degrees) between the root's forward and world forward.
				door1.myFloor.root3DObject.transform.Translate(-currGO.transform.localPosition, Space.World);
				door1.myFloor.root3DObject.transform.RotateAround(currGO.transform.position, Vector3.up, Vector3.Angle(currGO.transform.forward, Vector3.forward));

				// Door previews are finished here, so two-sided duplication, real shaders,
				// mirroring and material sets are all skipped.
				ignoreTwoSidedPreview = true;
				setupRealShadersAfterBuildLot = false;
				ignoreMirrorCondition = true;
				skipSetupSets = true;
			}
			else if (currLot.type == CatalogType.Windows && !string.IsNullOrEmpty(uriProject))
			{
				// Follows the same project load and installation-wall search as the door branch.
				SimpleFlatBuilder windowFlat = new SimpleFlatBuilder();
				yield return windowFlat.Init(uriProject);

				UFWallsPlan wallForInstalation = null;
				foreach (UFWallsPlan w in windowFlat.CurrentProject.Flat.currentFloor.walls)
				{
					if (w.GetOption("b_installationWall", false))
					{
						wallForInstalation = w;
						break;
					}
				}
				if (wallForInstalation == null)
				{
					Debug.LogError("Could not find a wall to install the door on.");
					if (callback != null) callback(null);
					yield break;
				}


				bool flip = currLot.HasModifier("FlipOnPreview");
                UFWindow window = HoleManager.CreateWindow(currLot, wallForInstalation.Center, wallForInstalation);

                float overFloor;
				if (!FUtilities.FloatTryParse(currLot.Get2DModifierValue("SetupBeginOverfloor"), out overFloor))
				{
					overFloor = 0.0f;
				}
				window.SetupOverFloor(overFloor);

				// The window faces along the wall's right axis, reversed when FlipOnPreview is
				// present.
				window.transform.right = (flip ? -1.0f : 1.0f) * window.myWall.transform.right;

				yield return windowFlat.Build3D();

				// A plane measuring 0.0001 by 0.0001 is added at floor level under the window.
				AddOnFloorAddPlaneInChildren(window.instanceGO, "invisible_onfloor");

				if (window.holeBorder != null)
				{
					window.holeBorder.transform.SetParent(window.instanceGO.transform);
				}

				Bounds bb = FUtilities.GetTrullyBoundsOfHierarchy(window.instanceGO, false, true);
				currGO = new GameObject("HoleObjectRoot");
				currGO.transform.position = bb.center;
				// The root faces opposite the wall's forward, and the floor root is then shifted
				// and turned as in the door branch.
				currGO.transform.forward = -window.myWall.transform.forward;
				window.instanceGO.transform.SetParent(currGO.transform);
				currGO.transform.SetParent(window.myFloor.root3DObject.transform);
				
				window.myFloor.root3DObject.transform.Translate(-currGO.transform.localPosition, Space.World);
				window.myFloor.root3DObject.transform.RotateAround(currGO.transform.position, Vector3.up, Vector3.Angle(currGO.transform.forward, Vector3.forward));
					
				ignoreTwoSidedPreview = true;
				setupRealShadersAfterBuildLot = false;
				ignoreMirrorCondition = true;
				skipSetupSets = true;
			}
            else if (currLot.type == CatalogType.Doors && !string.IsNullOrEmpty(patternData))
			{
				// A door is built from the pattern with a fixed 0.9 × 2.1 × 0.1 size.
				currGO = UFWallsSolid.BuildParametricDoor(patternData, 0.2f, currLot, new Vector3(0.9f, 2.1f, 0.1f));

				yield return UFDoor.BuildReplacedElement(currGO, currLot);
			}
			else if (currLot.type == CatalogType.Walls)
			{
				// A wall runs from x = -1.5 to 1.5, three units long. Its height is 2.8 when
				// BuiltInTop is present and the lot's own height otherwise.
				WallBuilder wb = new WallBuilder(currLot, new Vector3(-1.5f,0,0), new Vector3(1.5f, 0, 0), currLot.HasModifier("BuiltInTop") ? 2.8f : currLot.size.y, 0.1f, null, true);
				yield return wb.Build();
				currGO = wb.BuildResult;
				setupRealShadersAfterBuildLot = false;
				skipSetupSets = true;
			}
			
			else if (!string.IsNullOrEmpty(parametricHole))
			{
				// currGO is set only inside the build callback; one frame is then yielded before
				// currGO is used.
				TestWBuild.BuildWindow(new FSParametricHole(JSON.JsonDecodeH(parametricHole)), WECommonGUI.handler.handle, (GameObject go ) => { currGO = go; }, null);
				yield return null;
			}

			else //means it's a default cases
			{
				// Plinths are built along a 0.2 long segment on z, from -0.1 to 0.1. The ref join
				// radius and cut types are not used afterwards.
				if ((currLot.type == CatalogType.Plinths || currLot.type == CatalogType.PlinthsCeil) && currLot.HasModifier("PlinthData"))
                {
					float tempMaxJoinRadius = 0.0f;
					int startCutType = 0;
					int endCutType = 0;
					int middleCutType = 0;
					List<Vector3> dirCurve = new List<Vector3>();
					dirCurve.Add(Vector3.forward * -0.1f);
					dirCurve.Add(Vector3.forward * 0.1f);
					currGO = UFWallsSolid.BuildPlinths("Plinth", dirCurve, currLot, true, ref tempMaxJoinRadius, ref startCutType, ref endCutType, ref middleCutType, Vector3.up, "plinth");
					currGO.AddComponent<MaterialSetter>().confs = LoadManager.CollectMeshMatConfigs(currGO, true);
				}
				else
				{
					// Lots with InitState are assembled by the scene builder, which also handles
					// their sets and shaders.
					if (currLot.HasModifier("InitState"))
					{
						FurnitureSceneBuilder fsb = new FurnitureSceneBuilder(currLot);
						yield return fsb.Build();
						currGO = fsb.BuildResult;
						skipSetupSets = true;
						setupRealShadersAfterBuildLot = false;
					}
					else
					{
						yield return currLot.LoadObjects();

						// A lot whose source object failed to load ends the build with null.
						if (currLot.sourceGO == null)
						{
							Debug.Log("SoueceGO is NULL!");
							if (callback != null) callback(null);
							yield break;
						}
						yield return null;

						yield return LoadManager.InstantiateGameObject(currLot, Vector3.zero, Quaternion.identity, (GameObject res) => { currGO = res; });
						// Loaded doors also get their replaced-element setup and an animation
						// player.
						if (currLot.type == CatalogType.Doors)
						{
							yield return UFDoor.BuildReplacedElement(currGO, currLot);
							CUtility.TryAddComponent<AnimationPlayerGeneric>(currGO);
							yield return null;
						}
					}
				}
			}

			

		}

		if (setupRealShadersAfterBuildLot)
		{
			MaterialsManager.SetupRealShadersByMatName(currGO);
		}

		// case we haven't mesh filter - drop building it
		if (currGO.GetComponentsInChildren<MeshFilter>().Length == 0)
		{
			// A result with no mesh is discarded. The object registered under the lot's asset URL
			// and hash is destroyed through LoadManager as well.
			Debug.Log("Mesh filters is NULL!");
			Object.Destroy(currGO);

			LoadManager.DestroyObject(currLot.unity3dURL, currLot.unity3dURLmd5);

			if (callback != null) callback(null);
			yield break;
		}

		// Bounds are measured once, before the platband and sets are added, and drive the platband
		// size.
		Bounds bounds = FUtilities.GetBoundsOfHierarchy(currGO);
		ParametricDoor pd = currGO.GetComponent<ParametricDoor>();
		if (currLot.HasModifier("AddPlatband"))
		{
			// A ParametricDoor that already has its own platband gets no extra frame.
			if (pd == null || pd.commPlatband == null)
			{
				Vector3 originalSize = bounds.size;
				// A rectangle at z = 0 traced through the bounds corners in X and Y.
				List<Vector3> outline = new List<Vector3>() { new Vector3(bounds.min.x, bounds.min.y, 0.0f), new Vector3(bounds.min.x, bounds.max.y, 0.0f), new Vector3(bounds.max.x, bounds.max.y, 0.0f), new Vector3(bounds.max.x, bounds.min.y, 0.0f) };
				GameObject sideGO = PlatbandManager.CreateDefaultPlatband(outline, Vector3.zero, Vector3.forward, platbandType, false);
				Bounds platbandBounds = FUtilities.GetBoundsOfHierarchy(sideGO);

				// Scales the generated frame back to the object's size; a 0.9 wide object with a
				// 1.0 wide frame gives x scale 0.9.
				Vector3 platbandScale = new Vector3(originalSize.x / platbandBounds.size.x, originalSize.y / platbandBounds.size.y, 1.0f);

				// Half the depth along forward: the front frame sits at +offset facing out, and
				// the copy at -offset faces the other way.
				Vector3 platbandOffset = currGO.transform.forward * originalSize.z * 0.5f;

				sideGO.transform.position = platbandOffset + currGO.transform.position;
				sideGO.transform.forward = platbandOffset;

				GameObject backSide = Object.Instantiate(sideGO);
				backSide.transform.position = -platbandOffset + currGO.transform.position;
				backSide.transform.forward = -platbandOffset;

				List<GameObject> sides = new List<GameObject>();
				sides.Add(sideGO);
				sides.Add(backSide);

				// Both sides are merged into the first one, which is then scaled, placed at the
				// front offset and parented to the object.
				GameObject platband = UFWallsSolid.CombineSimpleGOSToFirst(sides, "Platband");
				if (platband != null)
				{
					platband.transform.localScale = platbandScale;
					platband.transform.position = platbandOffset + currGO.transform.position;
					platband.transform.forward = platbandOffset;
					platband.transform.parent = currGO.transform;

					if (platband.GetComponent<Renderer>() != null)
					{
						platband.AddComponent<MeshCollider>();
						platband.AddComponent<ShowHintClickMe>().forGO = currGO;


						// clone the material
						platband.GetComponent<Renderer>().material = new Material(platband.GetComponent<Renderer>().sharedMaterial);

						// setup MaterialSetter
						MaterialSetter ms = currGO.GetComponent<MaterialSetter>();
						// Works like the platband branch, with the conf pointing at the frame's
						// own renderer.
						if (ms == null)
						{
							ms = currGO.AddComponent<MaterialSetter>();
							ms.confs = new List<MeshMatConfig>();
							currGO.AddComponent<ShowHintClickMe>();
						}
						MeshMatConfig mmc = new MeshMatConfig();
						mmc.caption = LanguageManager.GetTranslateWord("90_colplatband");
						mmc.id = "platband";
						mmc.subId = "platband";
						mmc.matIndx = 0;
						mmc.mr = platband.GetComponent<Renderer>() as MeshRenderer;
						mmc.typeOfMat = MaterialType.WallBeton;
						ms.confs.Add(mmc);
					}

				}
			}
		}


		// The first lot id of each set is requested in one batch; the request callback replaces
		// gettedLots with the returned lots.
		if (currLot.sets != null && !skipSetupSets)
		{
			List<string> ids = new List<string>();
			for (int i = 0; i < currLot.sets.Count; i++)
			{
				if (currLot.sets[i].lotids != null && currLot.sets[i].lotids.Count > 0)
					ids.Add(currLot.sets[i].lotids[0]);
			}
			List<Lot> gettedLots = new List<Lot>();
			yield return CatalogObjectStatic.GetLotsByIds(ids, delegate(SearchLotsResult sres) 
			{ gettedLots = sres.lots; }, null, true);
			// A set with no ids skips loading but is still applied. A set whose lot was not
			// returned is skipped entirely by the continue.
			for (int i = 0; i < currLot.sets.Count; i++)
			{
				if (currLot.sets[i].lotids != null && currLot.sets[i].lotids.Count > 0)
				{
					Lot presetInfoLot = null;
					foreach (Lot l in gettedLots)
					{
						if (l.id == currLot.sets[i].lotids[0])
						{
							presetInfoLot = l;
							break;
						}
					}
					if(presetInfoLot == null)
						continue;

					yield return presetInfoLot.LoadMatSource();
				}
				

				// Each set is delivered by message to the object's components, with three frames
				// between sets.
				SetterInfo info = new SetterInfo(currLot.sets[i], true);
				currGO.SendMessage("SetupMatConfigFromLot", info);
				yield return null;
				yield return null;
				yield return null;
			}
		}






		// Two-sided preview: the object is placed, copied rotated 180 degrees about up and moved
		// right by its width plus 0.1, so 0.9 for 0.8 width. A root at the midpoint then holds
		// both.
		if (!ignoreTwoSidedPreview && currLot.HasModifier("TwoSidedPreview"))
		{
			Bounds bounds2 = FUtilities.GetBoundsOfHierarchy(currGO);

			currGO.transform.position = position;
			currGO.transform.rotation = rotation;
			GameObject copy = Object.Instantiate(currGO, position, rotation * Quaternion.AngleAxis(180.0f, Vector3.up));

			copy.transform.Translate(Vector3.right * (bounds2.size.x + 0.1f), Space.Self);

			GameObject root = new GameObject("root");
			root.transform.position = (copy.transform.position + currGO.transform.position) * 0.5f;
			root.transform.rotation = rotation;

			// In two-sided mode Mirrored flips both copies.
			if (currLot.HasModifier("MirrorCondition") && currLot.Get2DModifierValue("MirrorCondition").Equals("Mirrored"))
			{
				GUtilities.MirrorByX(currGO);
				GUtilities.MirrorByX(copy);
			}

			currGO.transform.parent = root.transform;
			copy.transform.parent = root.transform;

			// The pair's root replaces the result, so the final placement moves both copies
			// together.
			currGO = root;

		}

		else if (currLot.HasModifier("MirrorCondition") && !ignoreMirrorCondition && currLot.Get2DModifierValue("MirrorCondition").Equals("Mirrored"))
		{
			GUtilities.MirrorByX(currGO);
		}

		// Final placement; for two-sided previews this centres the pair on the given position.
		currGO.transform.position = position;
		currGO.transform.rotation = rotation;

		if (callback != null)
			callback(currGO);

		yield return null;
	}

	/// <summary>
	/// A tiny upward-facing plane is created at the object's x and z with y = 0 and is parented
	/// under the object when creation succeeds.
	/// </summary>
	static void AddOnFloorAddPlaneInChildren(GameObject go, string name)
	{
		var ff = FUtilities.CreatePlane(new Vector3(go.transform.position.x, 0, go.transform.position.z), Vector3.up, MaterialsManager.GenerateMaterialFromProps(), 0.0f, name, name, 0.0001f, 0.0001f);
		if (ff != null)
		{
			ff.transform.parent = go.transform;
		}
	}
}
