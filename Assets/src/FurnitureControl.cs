/*
 * Keeps one piece of furniture in sync between its 2D plan object and its 3D model. The 2D
 * transform holds the plan position, footprint scale and yaw. The 3D instance (instanceGO) takes
 * its position from that transform plus delta2D_3D, its full rotation from eulerOf3DObject, and
 * its scale from GetScaleObject. While the model loads, an empty dummyFurniture stands in for it.
 * InstanceGO waits for setsSetuped and then runs either the real-model loader or the composite
 * loader; the composite loader needs the components and option objects that
 * PrepareToInstantiateCompositeObject prepared. DragFurniture moves the 2D transform under the
 * mouse with wall, side and point snapping, then pushes the result to 3D. SerializeToFS and
 * UpdateFromFS round-trip the saved state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using UnityEngine;
using Debug = UnityEngine.Debug;


public class FurnitureControl : SurfacedObject, IPoolable
{
	/// <summary>
	/// Height of the object above its room floor. UpdateOF fills it as the local y minus
	/// myRoom.shiftUp. During a drag it temporarily holds a raw local y until UpdateOF runs at the
	/// end.
	/// </summary>
	public float overFloor = 0f;
	public float shiftCollider = 0f;
	/// <summary>
	/// Created lazily by UpdateCompositeSpecData. For composite lots it collects articles,
	/// elements, orientation and the values of the chosen options.
	/// </summary>
	public Hashtable compositeSpecData;
	/// <summary>
	/// The 2D plan view object. ShowCounter and rendererEnabled toggle its Renderer, ApplyVariables
	/// toggles its active state, and DestroyThis returns its Furniture2Dview to ObjectsPool unless
	/// DoNotPoolCounter is set.
	/// </summary>
	public GameObject counter;
	public List<SubFurniture> subFurnitures;//объекты которые могут быть прикреплены к основному объекту
	/// <summary>
	/// Filled from saved data by UpdateFromFS. LoadAndInstanceRealObject replays these entries
	/// after the model exists, because AddSubFurniture looks up ExtSubFurnitureOption components on
	/// instanceGO.
	/// </summary>
	public List<FSSubFurniture> fsSubFurnitures;
	public bool DoNotPoolCounter { get; set; }
	/// <summary>
	/// Set from saved data or by UpdateAnimationState. After a model loads it is compared with
	/// AnimationPlayer.defaultIsClose to decide whether to force-play the "do" animation.
	/// </summary>
	public bool doState = false;
	/// <summary>
	/// Flips the counter's x scale, the sign of the 3D instance's x scale, delta2D_3D.x, and the
	/// composite orientation value.
	/// </summary>
	public bool mirrored = false;
	
	/// <summary>
	/// Offset applied in the object's own space when a drag snaps onto a "2DDoom" point.
	/// ApplyShiftCenter copies it from an ExtShiftCenter component when one is present.
	/// </summary>
	public Vector3 shiftDoomyPos = Vector3.zero;
	/// <summary>
	/// Set by CreateCollider. Init starts the counter view only while this is false.
	/// </summary>
	public bool isInited = false;
	public bool canBeEdited = true;
	public List<Room> myRooms;
	/// <summary>
	/// Recomputed by UpdateNearWalls each time UpdateMyRoom runs.
	/// </summary>
	public List<UFWallsPlan> NearWalls { get; private set; } =new List<UFWallsPlan>();
	/// <summary>
	/// Extra length added to every wall-search ray, so a wall up to 0.1 units beyond a face still
	/// counts as touching it.
	/// </summary>
	private const float nearWallFindDelta = 0.1f;
	/// <summary>
	/// Null means stale. ResetNearWallPartsCache clears it, and Update2DFrom3D calls that after the
	/// model moves.
	/// </summary>
	private List<GameObject> cacheNearWallParts;
	public Material mt;
	private Transform _thisTransform = null;
	
	/// <summary>
	/// Acts only when the counter's active state disagrees with !HiddenByGroup, so repeated calls
	/// with unchanged group visibility do nothing. Otherwise it switches the 2D collider, the
	/// counter and the 3D instance together. In 3D it starts loading a model if none exists and the
	/// object has just become visible.
	/// </summary>
	public override void ApplyVariables()
	{
		base.ApplyVariables();
		if (counter != null && counter.activeSelf != !HiddenByGroup)
		{
			var col = GetComponent<Collider>();
			if (col != null)
			{
				col.enabled = !HiddenByGroup;
			}
			counter.SetActive(!HiddenByGroup);
			ActivateInstanceGO(!HiddenByGroup);
			if (URGui.in3D && instanceGO == null && !HiddenByGroup)
				StartCoroutine(InstanceGO());
		}
	}

	/// <summary>
	/// Reads false when there is no counter. Both accessors assume the counter carries a Renderer.
	/// </summary>
	public bool rendererEnabled
	{
		get { return counter != null && counter.GetComponent<Renderer>().enabled; }
		set
		{
			if (counter != null)
			{
				counter.GetComponent<Renderer>().enabled = value;
			}
		}
	}

	/// <summary>
	/// Guard for LazyLoadAndSetupTexture. A request that arrives while a counter view is being
	/// built is dropped, not queued.
	/// </summary>
	bool update2DViewInProcess = false;

	public override bool FlipableInGroup
	{
		get{ return true; }
	}

	public override bool CanRotateInMultiselect {
		get { return true; }
	}

	public override bool IsInited
	{
		get { return isInited; }
	}

	public override bool Groupable
	{
		get { return true; }
	}

	/// <summary>
	/// Casts one ray at floor height from the centre backwards along -forward, reaching half the
	/// depth plus 0.1. With a depth of 0.6 the ray is 0.4 long, so it finds the wall just behind
	/// the back face.
	/// </summary>
	public UFWallsPlan MyWall {
		get {
			return GetNearWall(new Ray(new Vector3(thisTransform.position.x, 0, thisTransform.position.z), -thisTransform.forward), thisTransform.localScale.z * 0.5f + nearWallFindDelta);
		}
	}

	private void UpdateNearWalls() {
		NearWalls = GetNearWalls();
	}

	/// <summary>
	/// Casts six rays against the 2DWalls layer and keeps the hits that belong to this object's
	/// floor. Each horizontal ray starts on one face and runs across the whole footprint plus 0.1,
	/// so it finds a wall inside the footprint or just past the opposite face. The last two rays go
	/// 0.1 down and height plus 0.1 up from floor level. A wall hit by several rays is added once
	/// per ray.
	/// </summary>
	private List<UFWallsPlan> GetNearWalls() {
		var nearwall = new List<UFWallsPlan>();
		Vector3 pos = new Vector3(thisTransform.position.x, 0, thisTransform.position.z);
		var rayDists = new KeyValuePair<Ray, float>[]{
			new KeyValuePair<Ray, float>(new Ray(pos + thisTransform.localScale.z * 0.5f * thisTransform.forward, -thisTransform.forward), thisTransform.localScale.z + nearWallFindDelta),
			new KeyValuePair<Ray, float>(new Ray(pos - thisTransform.localScale.z * 0.5f * thisTransform.forward, thisTransform.forward), thisTransform.localScale.z + nearWallFindDelta),
			new KeyValuePair<Ray, float>(new Ray(pos + thisTransform.localScale.x * 0.5f * thisTransform.right, -thisTransform.right), thisTransform.localScale.x + nearWallFindDelta),
			new KeyValuePair<Ray, float>(new Ray(pos - thisTransform.localScale.x * 0.5f * thisTransform.right, thisTransform.right), thisTransform.localScale.x + nearWallFindDelta),
			new KeyValuePair<Ray, float>(new Ray(pos,  -thisTransform.up), nearWallFindDelta),
			new KeyValuePair<Ray, float>(new Ray(pos,  thisTransform.up), thisTransform.localScale.y * 1 + nearWallFindDelta),
		};
		
		foreach (var item in rayDists)
		{
			var _ufWall = GetNearWall(item.Key, item.Value);
			if (_ufWall == null || !ReferenceEquals(_ufWall.myFloor, myFloor))
				continue;
			nearwall.Add(_ufWall);
		}
		return nearwall;
	}
	
	/// <summary>
	/// Returns the cached list when there is one. With no 3D instance yet, an empty list is cached
	/// and returned, and it stays until ResetNearWallPartsCache. Otherwise it collects Wall3D
	/// objects touching any of the six faces of the model's box.
	/// </summary>
	public List<GameObject> GetNearWallParts() {
		if (cacheNearWallParts != null)
			return cacheNearWallParts;
		cacheNearWallParts= new List<GameObject>();
		if (instanceGO == null) {
			return cacheNearWallParts;
		}
		float k = this.DummyShiftToDown ? -1f : 1f;
		Vector3 size = this.thisTransform.localScale * 0.5f;
		// Moves from the instance pivot by half the height along up, or down when DummyShiftToDown
		// is set, to reach the box centre the face rays start from.
		Vector3 pos = instanceGO.transform.position + k * size.y * instanceGO.transform.up;
		List<KeyValuePair<Ray, float>> rays = new List<KeyValuePair<Ray, float>>();
		// Each pair of calls asks Controls3DManager.GetPlaneRays for rays starting on one face and
		// pointing inward across the box, given the face centre, the direction and two half-extent
		// vectors. The ray length is the full Size along that axis plus 0.1, so the rays also
		// cover the opposite face.
		rays.AddRange(Controls3DManager.GetPlaneRays(pos - size.z * instanceGO.transform.forward, instanceGO.transform.forward, size.y * instanceGO.transform.up, size.x * instanceGO.transform.right, Size.z + nearWallFindDelta, 0f));
		rays.AddRange(Controls3DManager.GetPlaneRays(pos + size.z * instanceGO.transform.forward, -instanceGO.transform.forward, size.y * instanceGO.transform.up, size.x * instanceGO.transform.right, Size.z + nearWallFindDelta, 0f));

		rays.AddRange(Controls3DManager.GetPlaneRays(pos - size.y * instanceGO.transform.up, instanceGO.transform.up, size.z * instanceGO.transform.forward, size.x * instanceGO.transform.right, Size.y + nearWallFindDelta, 0f));
		rays.AddRange(Controls3DManager.GetPlaneRays(pos + size.y * instanceGO.transform.up, -instanceGO.transform.up, size.z * instanceGO.transform.forward, size.x * instanceGO.transform.right, Size.y + nearWallFindDelta, 0f));

		rays.AddRange(Controls3DManager.GetPlaneRays(pos - size.x * instanceGO.transform.right, instanceGO.transform.right, size.y * instanceGO.transform.up, size.z * instanceGO.transform.forward, Size.x + nearWallFindDelta, 0f));
		rays.AddRange(Controls3DManager.GetPlaneRays(pos + size.x * instanceGO.transform.right, -instanceGO.transform.right, size.y * instanceGO.transform.up, size.z * instanceGO.transform.forward, Size.x + nearWallFindDelta, 0f));

		foreach (var item in rays)
		{
			var _go = GetNearWallPart(item.Key, item.Value);
			if (_go != null) {
				cacheNearWallParts.AddIfNotNull(_go);

			}
		}
		return cacheNearWallParts;
	}

	private static int wallsMask = 0;
	private UFWallsPlan GetNearWall(Ray ray, float dist)
	{
		// The mask is computed on first use and kept in a static field shared by all instances;
		// zero marks "not computed yet".
		if (wallsMask == 0)
		wallsMask = 1 << LayerMask.NameToLayer("2DWalls");
		RaycastHit _hit;
		if (Physics.Raycast(ray, out _hit, dist, wallsMask))
		{
			return _hit.collider.gameObject.GetComponent<UFWallsPlan>();
		}
		else
			return null;
	}

	private static int wallsPartsMask =0;
	/// <summary>
	/// Shared static buffer for RaycastNonAlloc in GetNearFloorPart. Hits beyond ten on one ray are
	/// dropped, and each call overwrites the buffer, so results must be read before the next call.
	/// </summary>
	private static RaycastHit[] hitsInfo = new RaycastHit[10];
	/// <summary>
	/// Returns the first Wall3D collider hit. When that collider carries ShowHintClickMe, its forGO
	/// is returned instead, so a sub-collider reports the object it belongs to.
	/// </summary>
	private GameObject GetNearWallPart(Ray ray, float dist)
	{
		if (wallsPartsMask == 0)
			wallsPartsMask = 1 << LayerMask.NameToLayer("Wall3D");
		RaycastHit _hit;
		if (Physics.Raycast(ray, out _hit, dist, wallsPartsMask))
		{
			var _showHintClickMe = _hit.collider.gameObject.GetComponent<ShowHintClickMe>();
			if (_showHintClickMe == null)
			{
				return _hit.collider.gameObject;
			}
			else
			{
				return _showHintClickMe.forGO;
			}
		}
		else
			return null;
	}

	static int floorMask = 0;
	/// <summary>
	/// Scans the non-allocating hit buffer in the order Unity fills it, which is not sorted by
	/// distance. Returns the first Room found on this object's floor, or null.
	/// </summary>
	private Room GetNearFloorPart(Ray ray, float dist)
	{
		if (floorMask == 0)
			floorMask = 1 << LayerMask.NameToLayer("floor");
		int objCount = Physics.RaycastNonAlloc(ray, hitsInfo, dist, floorMask);
		for (int i = 0; i < objCount; i++) {
			Room _room = CUtility.GetPOPObject(hitsInfo[i].collider.gameObject) as Room;
			if (_room != null && ReferenceEquals(_room.myFloor, myFloor))
				return _room;
		}
		return null;
	}

	public bool SnappedToUnCutWall {
		get {
			UFWallsPlan _ufw = MyWall;
			if (_ufw == null)
				return false;
			return _ufw.DontCut;
		}
	}

	public override float OverFloor
	{
		get
		{
			return overFloor;
		}
	}

	/// <summary>
	/// Grouped furniture cannot be added to favourites; anything else can.
	/// </summary>
	public override bool CanAddToFavorite {
		get {
			if (inGroup)
				return false;
			return true;
		}
	}

	/// <summary>
	/// Set by Hover. UnHover clears it only while it still points at this instance, so an object
	/// hovered in between is not cleared by mistake.
	/// </summary>
	public static FurnitureControl currentHovered = null;

	/// <summary>
	/// When true, InstanceGO keeps the dummy, skips downloading, and marks the object as loaded.
	/// </summary>
	public static bool DisableDownloadAndInstantiate3D = false;

	/// <summary>
	/// Stores "R" or "L" in the composite spec data. This is skipped for non-composite lots and for
	/// lots with MirroredByX, which MirrorObject also refuses to flip.
	/// </summary>
	private void UpdateMirrorValueForComposite()
	{
		if (!lot.isComposite || lot.HasModifier("MirroredByX"))
			return;
		UpdateCompositeSpecData("orientation", mirrored ? "R" : "L");
	}

	/// <summary>
	/// Called from StartInit. In 3D it starts the model load first, then records the composite
	/// orientation, starts the 2D counter view if CreateCollider has not run yet, and subscribes to
	/// lot changes. OnDestroy removes that subscription.
	/// </summary>
	void Init()
	{
		if (URGui.in3D)
			CommonHelper.RunCoroutine(InstanceGO());
		UpdateMirrorValueForComposite();
		if(!isInited)
			CommonHelper.RunCoroutine(LazyLoadAndSetupTexture());
		if (this.lot != null)
		{
			this.lot.OnLotChange += OnLotChange;
		}

	}

	/// <summary>
	/// Ignored until the lot reports ImportDone. A 2D change broadcasts the lot to children so
	/// their textures refresh; a 3D change destroys and reloads the model.
	/// </summary>
	private void OnLotChange(bool upd2D, bool upd3D)
	{
		if (!this.lot.ImportDone)
			return;
		Debug.Log($"On Lot Change: 2d {upd2D}, 3d: {upd3D} ");
		if(upd2D)
			this.gameObject.BroadcastMessage("UdateSourceTextureFromLot", this.lot, SendMessageOptions.DontRequireReceiver);
		if (upd3D)
			Destroy3AndInstantiate();
	}

	private void OnEnable()
	{
		EnableClickMe(true);
	}

	private void OnDisable()
	{
		EnableClickMe(false);
	}

	private void OnDestroy()
	{
		if (this.lot != null)
		{
			this.lot.OnLotChange -= OnLotChange;
		}
		StopAllCoroutines();
		if (instanceGO != null) Destroy(instanceGO);
		if (dummyFurniture != null) Destroy(dummyFurniture);
		Clear();
	}
	
	private void EnableClickMe(bool en) {
		
	}
	
	/// <summary>
	/// With CreateColliderBy2DPlan and a source texture, a mesh collider is built from the plan
	/// texture, with x mirrored when needed. Otherwise a unit box is used, which the transform
	/// scale stretches to the real size. Because sholeDelta is 0 the box is 1×1×1, centred at y
	/// 0.5, or at y -0.5 when DummyShiftToDown hangs the object below its pivot.
	/// </summary>
	public void CreateCollider()
	{
		if (lot.HasModifier("CreateColliderBy2DPlan") && lot.sourceTexture != null) {
			var wall = gameObject.AddComponent<MeshCollider>();
			wall.sharedMesh = FUtilities.CreateMeshByTex((Texture2D)lot.sourceTexture, 1, mirrored ? -1 : 1, 1, -.5f, 1);
			wall.enabled = !HiddenByGroup;
		} else {
			BoxCollider col = gameObject.GetComponent<BoxCollider>();
			if (col == null)
				col = gameObject.AddComponent<BoxCollider>();
			float sholeDelta = 0.0f;
			col.size = new Vector3(1f, 1f - sholeDelta, 1f);
			col.center = Vector3.up * (0.5f - sholeDelta*0.5f)*(DummyShiftToDown ? -1 : 1);
			col.enabled = !HiddenByGroup;
		}
		isInited = true;
	}

	/// <summary>
	/// Logs and returns when there is no model or the id is not among the known materials.
	/// Otherwise it rebuilds a setter from the stored lot and modifier and reapplies it through
	/// SetupMatConfigFromLot2D.
	/// </summary>
	private void ResetupMatById(string _id)
	{
		if (instanceGO == null || _matsOfFurniture == null || !_matsOfFurniture.ContainsKey(_id))
		{
			Debug.Log(string.Format("Mat with id: {0}, not found!", _id));
			return;
		}
		var mmc = new SetterInfo();
		mmc.id = _id;
		mmc.lot = _matsOfFurniture[_id].lot;
		mmc.mod = _matsOfFurniture[_id].mod;
		SetupMatConfigFromLot2D(mmc);
	}
	
	/// <summary>
	/// Lots with MirroredByX cannot be flipped. Negating delta2D_3D.x keeps the composite offset on
	/// the mirrored side.
	/// </summary>
	public override void MirrorObject()
	{
		if (lot.HasModifier("MirroredByX"))
			return;
		mirrored = !mirrored;
		delta2D_3D.x *= -1f;
		bool res = false;
		string s;
		float f;
		// When the view manager reports a view option for this object, the counter is redrawn
		// through Update2DView with the flag returned in res. Otherwise the counter object is
		// flipped by a negative x scale.
		if (ViewManager.GetSVGViewOption(this, out s, ref res, out f))
		{
			Update2DView(res, 0f);
		}
		else if (counter != null)
		{
			if (mirrored)
			{
				counter.transform.localScale = new Vector3(-1, 1, 1);
			}
			else
			{
				counter.transform.localScale = Vector3.one;
			}
		}
		// The plan-shaped mesh collider is regenerated so its outline follows the new mirror sign.
		if(lot.HasModifier("CreateColliderBy2DPlan") && lot.sourceTexture != null) {
			gameObject.GetComponent<MeshCollider>().sharedMesh = FUtilities.CreateMeshByTex((Texture2D)lot.sourceTexture, 1, mirrored ? -1 : 1, 1, -.5f, 1);
		}
		UpdateMirror3D();
		UpdateMirrorValueForComposite();
	}

	/// <summary>
	/// Returns null once the component has been destroyed (Unity's overloaded null test).
	/// SimpleDrag and SerializeToFS rely on this to bail out. The transform is cached after the
	/// first access.
	/// </summary>
	public Transform thisTransform {
		get {
			if (this == null)
				return null;
			if (_thisTransform == null)
				_thisTransform = this.transform;
			return _thisTransform;
		}
	}

	/// <summary>
	/// Runs Init, then sets the picking layer. When editing flat furniture is disabled,
	/// non-editable objects go to Ignore Raycast so clicks pass through them. Composite lots start
	/// preparing their components. The b_Disable options switch off transforming and customising,
	/// and LimitTheWall adds a handler and tells it to refresh connected objects.
	/// </summary>
	private void StartInit()
	{
		instanceInProcess = false;
		if (this.lot != null && this.lot.HasModifier("ConfigureLights"))
		{
			LightSettingsData = new LightSettings(this, LightSourceType.None);
		}
		Init();
		if (!canBeEdited && UGlobalParameters.DisableEditInFlatFurniture)
			gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
		else
			gameObject.layer = LayerMask.NameToLayer("Furniture");
		if (this.lot.isComposite)
			StartCoroutine(PrepareToInstantiateCompositeObject());
		if (GetOption("b_DisableTransformation", false))
			isTransformable = false;
		if (GetOption("b_DisableCustomization", false))
			isCustomable = false;
		if (this.lot != null && this.lot.HasModifier("LimitTheWall"))
		{
			gameObject.TryAddComponent<ObjectTransformChangeHandler>();
			gameObject.SendMessage("UpdateConnectedObjects", SendMessageOptions.DontRequireReceiver);
		}
	}

	private void ApplyLightColor()
	{
		if (LightSettingsData != null)
		{
			LightSettingsData.ApplyPreviewColor();
		}
	}

	/// <summary>
	/// Applies the light preview colour and then enables or disables every VRLight in the model
	/// according to the light option.
	/// </summary>
	private void ApplyPreviewColor()
	{
		if (LightSettingsData != null)
		{
			LightSettingsData.ApplyPreviewColor();
		}
		ApplyVRLIghts();
	}

	private void ApplyVRLIghts()
	{
		if (instanceGO == null)
			return;
		bool lightEnabled = GetOptionEnableLight(true);
		foreach (VRLight vrLight in instanceGO.GetComponentsInChildren<VRLight>())
		{
			vrLight.enabled = lightEnabled;
		}
	}

	private void ApplyColorsToMe()
	{
		if (instanceGO != null)
			StartCoroutine(SetupMatsTo(instanceGO));
	}
	
	/// <summary>
	/// Working state shared between the drag loop and its helpers. OnDrawGizmosSelected draws
	/// hintMainPos and related points for debugging.
	/// </summary>
	bool dragFromCatalog = false;
	private RaycastHit forwardRaycastHit;
	private RaycastHit rightRaycastHit;
	private RaycastHit doomhit;
	private bool forwardHitted;
	private bool rightHitted;
	private bool glued;
	private bool doomed;
	private Vector3 tempLocalPosition;
	private Vector3 size;
	private Vector3 raypos;
	private Vector3 center;
	private Vector3 hintMainPos = Vector3.zero;
	
	/// <summary>
	/// Editor gizmos for the last drag hit point, the second hint point, cast rays and the object's
	/// size vector.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawSphere(hintMainPos, .02f);
		Gizmos.color = Color.green;
		Gizmos.DrawSphere(DI_hintSecondPos, .02f);
		if (toWallRays != null)
		{
			Gizmos.color = Color.yellow;
			for (int i = 0; i < toWallRays.Length; i++)
			{
				Gizmos.DrawSphere(toWallRays[i].Key.origin, 0.01f);
				Gizmos.DrawLine(toWallRays[i].Key.origin, toWallRays[i].Key.origin + toWallRays[i].Key.direction * toWallRays[i].Value);
			}
		}
		if (DI_CastRays != null)
		{
			Gizmos.color = Color.magenta;
			for (int i = 0; i < DI_CastRays.Length; i++)
			{
				Gizmos.DrawSphere(DI_CastRays[i].Key.origin, 0.02f);
				Gizmos.DrawLine(DI_CastRays[i].Key.origin, DI_CastRays[i].Key.origin + DI_CastRays[i].Key.direction * DI_CastRays[i].Value);
				
			}
		}
		Gizmos.color = Color.blue;
		Gizmos.DrawLine(thisTransform.position, thisTransform.position + DI_oSize);
		Gizmos.color = Color.magenta;
		Gizmos.DrawSphere(sCastPoint, 0.02f);
	}
	
	/// <summary>
	/// Runs a catalog drag and then records one undo entry. If the drop was out of limits or the
	/// object was destroyed, no undo entry is made. In 3D it waits up to 10 seconds, through
	/// CommonHelper.WaitForTimeoutAndBreakIf, for the model to exist before selecting it. The add
	/// command is inserted at index 0 so it comes ahead of the selection commands in the same
	/// URList.
	/// </summary>
	private IEnumerator StartDragFromCatalog()
	{
		dragFromCatalog = true;
		if (URGui.in3D)
			yield return null;//создает плоскую версию, а в ней вычисляется dragPos
		yield return StartCoroutine(DragFornitureFromCatalog(Vector3.up * lot.offset));
		if (IsOutOfLimit || Destroyed)
			yield break;
		List<ICommand> _commands = null;
		if(URGui.in2D)
			_commands = MultiselectManager.CheckAddSelect(this, false, false, false);
		else
		{
			yield return CommonHelper.WaitForTimeoutAndBreakIf(10f, () => instanceGO != null);
			_commands = MultiselectManager.SelectObject(instanceGO);
		}
		_commands.Insert(0, new URAddPOPObj(this, true));
		UndoRedo.InsertIntoUndoRedo(new URList(_commands, false));
	}

	public override void StartDragOffset(Vector3 d)
	{
		base.StartDragOffset(d);
		StartCoroutine(DragFurniture(d, null));
	}

	/// <summary>
	/// Passes "button already released" as the stop flag, so a drag started without the left button
	/// held runs a single loop step.
	/// </summary>
	public IEnumerator DragFurniture(Vector3 d, URList urs = null)
	{
		yield return StartCoroutine(DragFurniture(d, !InputVCR.handler.GetMouseButton(0), false, urs));
	}

	/// <summary>
	/// Stores the saved layers in layers3D for the parameterless RestoreLayers. Returns false
	/// outside 3D, where the static overload returns null.
	/// </summary>
	public bool SetupIgnoreRaycastLayer()
	{
		layers3D = SetupIgnoreRaycastLayer(instanceGO);
		return layers3D != null;
	}


	public static Dictionary<GameObject, int> SetupIgnoreRaycastLayer(List<POPObjectPart> gos)
	{
		var a = new List<GameObject>();
		for (int i = 0;i< gos.Count;i++)
		{
			a.Add(gos[i].gameObject);
		}
		return SetupIgnoreRaycastLayer(a);
	}
	
	/// <summary>
	/// Moves each object, and every child that has a Collider, to Ignore Raycast, recording each
	/// original layer once. Objects already on Ignore Raycast are not recorded, so RestoreLayers
	/// leaves them as they are, and a root that is already ignored is skipped together with its
	/// colliders. Returns null outside 3D or for a null list.
	/// </summary>
	public static Dictionary<GameObject, int> SetupIgnoreRaycastLayer(List<GameObject> gos)
	{
		if (gos != null && URGui.in3D)
		{
			var ignoreRaycastIndex = LayerMask.NameToLayer("Ignore Raycast");
			var saveLayers = new Dictionary<GameObject, int>();
			for (int i = 0; i < gos.Count; i++)
			{
				if (!saveLayers.ContainsKey(gos[i]) && gos[i].layer != ignoreRaycastIndex)
				{
					saveLayers.Add(gos[i], gos[i].layer);
					gos[i].layer = ignoreRaycastIndex;
					var _colliders = gos[i].GetComponentsInChildren<Collider>();
					if (_colliders.Length != 0)
					{
						foreach (Collider _col in _colliders)
						{
							if (!saveLayers.ContainsKey(_col.gameObject) && _col.gameObject.layer != ignoreRaycastIndex)
							{
								saveLayers.Add(_col.gameObject, _col.gameObject.layer);
								_col.gameObject.layer = ignoreRaycastIndex;
							}
						}
					}
				}
			}
			return saveLayers;
		}
		return null;
	}

	/// <summary>
	/// Same recording scheme as the GameObject list version, keyed by each POPObject's instanceGO.
	/// </summary>
	public static Dictionary<GameObject, int> SetupIgnoreRaycastLayer(List<POPObject> gos)
	{
		if (gos != null && URGui.in3D)
		{
			var ignoreRaycastIndex = LayerMask.NameToLayer("Ignore Raycast");
			var saveLayers = new Dictionary<GameObject, int>();
			for (int i = 0; i < gos.Count; i++)
			{
				if (!saveLayers.ContainsKey(gos[i].instanceGO) && gos[i].instanceGO.layer != ignoreRaycastIndex)
				{
					saveLayers.Add(gos[i].instanceGO, gos[i].instanceGO.layer);
					gos[i].instanceGO.layer = ignoreRaycastIndex;
					var _colliders = gos[i].GetComponentsInChildren<Collider>();
					if (_colliders.Length != 0)
					{
						foreach (Collider _col in _colliders)
						{
							if (!saveLayers.ContainsKey(_col.gameObject) && _col.gameObject.layer != ignoreRaycastIndex)
							{
								saveLayers.Add(_col.gameObject, _col.gameObject.layer);
								_col.gameObject.layer = ignoreRaycastIndex;
							}
						}
					}
				}
			}
			return saveLayers;
		}
		return null;
	}

	public static Dictionary<GameObject, int> SetupIgnoreRaycastLayer(GameObject go)
	{
		return SetupIgnoreRaycastLayer(new List<GameObject> { go });
	}

	public void RestoreLayers()
	{
		RestoreLayers(layers3D);
	}

	/// <summary>
	/// Entries whose object has been destroyed since the layers were saved are skipped.
	/// </summary>
	public static void RestoreLayers(Dictionary<GameObject, int> coliders)
	{
		if (coliders == null)
			return;
		foreach (var cold in coliders)
		{
			if (cold.Key != null)
				cold.Key.layer = cold.Value;
		}
	}

	public IEnumerator DragFurniture(Vector3 d,  bool _mouseButt)
	{
		yield return StartCoroutine(DragFurniture(d, _mouseButt, false,null));
	}

	/// <summary>
	/// Fills tempLocalPosition from a 3D mouse raycast, in the floor root's local space, and stores
	/// the height in overFloor. The model is first moved to the 2D position and taken off raycasts
	/// so the ray cannot hit itself.
	/// </summary>
	private void DragLotIn3D(Vector3 d)
	{
		bool pointHitted = false;
		bool overfurnitureSnap = GetComponent<OverFurnitureSnap>() != null;
		bool normalizeByHit = this.lot.HasModifier("NormalizeByHit");
		Bounds b = new Bounds();
		Vector3 hitPointNormal = Vector3.one, center = Vector3.zero;
		int softMask = FUtilities.GetMaskForLayers(new int[]
						{
							LayerMask.NameToLayer("MainPlane"),
							LayerMask.NameToLayer("Wall3D"),
							LayerMask.NameToLayer("floor"),
							LayerMask.NameToLayer("ceil")
						});
		int allMask = FUtilities.GetMaskForLayers(new int[]
		{
			LayerMask.NameToLayer("MainPlane"),
			LayerMask.NameToLayer("Wall3D"),
			LayerMask.NameToLayer("floor"),
			LayerMask.NameToLayer("ceil"),
			LayerMask.NameToLayer("3DMoveObjects"),
			LayerMask.NameToLayer("Default")
		});

		Update3DPosition(Vector3.zero);
		if (instanceGO != null) {
			SetupIgnoreRaycastLayer(instanceGO);
			b = FUtilities.GetBoundsOfHierarchy(instanceGO, false);
		}
		RaycastHit hit;
		// With OverFurnitureSnap and Ctrl not held, any surface including other objects can be
		// hit. Otherwise only the plane, walls, floor and ceiling are used.
		if (overfurnitureSnap && !HotKeysManager.ControlDown)
		{
			if (FUtilities.GetObjectHitInfoUnderMouse(null, out hit, allMask))
			{
				tempLocalPosition = myFloor.root3DObject.transform.InverseTransformPoint(hit.point);
				tempLocalPosition += d;
				pointHitted = true;
			}
		}
		else if (Physics.Raycast(CCamera.main.ScreenPointToRay(InputVCR.handler.mousePosition), out hit, 1000f, softMask))
		{
			// Non-floor hits are pushed 0.01 out along the surface normal so the object sits just
			// off the wall or ceiling.
			tempLocalPosition = myFloor.root3DObject.transform.InverseTransformPoint(hit.point) + (hit.collider.gameObject.layer == LayerMask.NameToLayer("floor") ? Vector3.zero : hit.normal * 0.01f);
			// Lifts the point so the model's bounds rest on the surface. With a bounds height of
			// 0.8 and a centre y of 0.1, the point moves 0.3 along up.
			tempLocalPosition += thisTransform.up * (b.size.y * .5f - b.center.y);
			tempLocalPosition += d;
			pointHitted = true;
		}
		if (pointHitted)
		{
			overFloor = tempLocalPosition.y;
			hintMainPos = hit.point;
			// The height now lives in overFloor, so y is zeroed to leave a horizontal plan
			// position.
			tempLocalPosition.y = 0;
			if (normalizeByHit)
			{
				hitPointNormal = hit.normal; center = hit.point;
			}
		}
		// With NormalizeByHit, the object is centred on the hit and turned to face along the
		// surface normal.
		if (normalizeByHit & pointHitted)
		{
			this.center = center;
			this.eulerOf3DObject = Quaternion.LookRotation(hitPointNormal).eulerAngles;
		}
	}

	/// <summary>
	/// Re-entry guard: a second DragFurniture started while one runs ends immediately.
	/// </summary>
	bool isDragging = false;
	private KeyValuePair<Ray, float>[] DI_CastRays;
	private KeyValuePair<Ray, float>[] toWallRays;
	private Vector3 DI_oSize;
	private Vector3 DI_hintSecondPos = Vector3.zero;
	Vector3 sCastPoint, sCastDirection;
	float sCastSize;
	/// <summary>
	/// Empty placeholder, with an OBBDrawer outside server builds, that stands in for the model
	/// while it loads. Load completion, ActivateInstanceGO and OnDestroy destroy it.
	/// </summary>
	GameObject dummyFurniture;

	/// <summary>
	/// Main drag coroutine. It returns at once when already dragging, when selection is required
	/// but missing, when the plan is view-only or drag is disabled, or when the object is locked or
	/// not transformable. Each frame the object follows the mouse, with snapping unless Ctrl or
	/// Shift is held or move snaps are off. The loop ends on left release, on right press, or after
	/// one step when _mouseButt is true. The end of the method settles room, height, rotation and
	/// 3D placement.
	/// </summary>
	public IEnumerator DragFurniture(Vector3 d, bool _mouseButt, bool checkSelected, URList urs = null)
	{
		if (isDragging)
			yield break;
		if (checkSelected && !isSelected && !msSelected)//можно орать пустую панель
			yield break;
		if (myFloor.myFlat.ViewOnly || UGlobalParameters.DisableDragAndDrop)
			yield break;
		if (!canBeEdited && UGlobalParameters.DisableEditInFlatFurniture)
			yield break;
		if (!isTransformable)
			yield break;
		isDragging = true;
		int countf = 0;
		var beginMPos = MouseOrbit.FramedScreenMousePosition;
		// Waits while the mouse stays still with the button held. countf becomes 1 only if at
		// least one frame was spent waiting.
		while (MouseOrbit.FramedScreenMousePosition == beginMPos && InputVCR.handler.GetMouseButton(0))
		{
			countf = 1;
			yield return null;
		}
		yield return new WaitForSeconds(0.05f);
		// A release after waiting without moving is a click, not a drag. Layers are restored, and
		// an object dragged from the catalog is destroyed if it was let go over the UI or out of
		// limits.
		if (!InputVCR.handler.GetMouseButton(0) && countf != 0)
		{
			isDragging = false;
			RestoreLayers();
			if (dragFromCatalog)
			{
				if (FUtilities.IsPointOnInterface() || IsOutOfLimit)
				{
					DestroyThis();
				}
				else
				{
					dragFromCatalog = false;
				}
			}
			DoomPointsManager.StopDragLot();
			yield break;
		}
		bool breakCol;
		PreDrag(out breakCol);
		if (breakCol)
		{
			isDragging = false;
			yield break;
		}
		bool cloned = false;
		Vector3 savePosC = thisTransform.localPosition;
		Vector3 ed = eulerOf3DObject;
		// Alt clones the object at its start position and start rotation and records the clone's
		// add command, into urs when given. This object is then the one being dragged, and the
		// offset it moved is later put on the clipboard.
		if (HotKeysManager.AltDown && !cloned)
		{
			yield return OnlyCloneThis(savePosC, ed, (clon) => {
				ICommand cp = new URAddPOPObj(clon, true);
				if (urs != null)
				{
					urs.Add(cp);
				}
				else
				{
					UndoRedo.InsertIntoUndoRedo(cp);
				}
			});
			cloned = true;
		}
		DoomPointsManager.OnStartDragLot(lot);
		BroadcastMessage("StopLightThis", SendMessageOptions.DontRequireReceiver);//инверсия
		gameObject.SendMessage("OnPreDrag", SendMessageOptions.DontRequireReceiver);
		int wallLayerMask = FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("Wall3D"), LayerMask.NameToLayer("2DWalls") });
		int saveLayer = gameObject.layer;
		gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");//чтобы онс не прицеплялся к себе же
		bool overfurnitureSnap = GetComponent<OverFurnitureSnap>() != null;
		bool snapBySide = this.lot.HasModifier("SnapBySide");
		// With move snaps off, side and over-furniture snapping are disabled as well.
		if (!EditSettings.MoveSnaps)
		{
			overfurnitureSnap = false;
			snapBySide = false;
		}
		bool snapToCeil = GetComponent<SnapToCeil>() != null;
		bool collisionSnap = false;
		size = transform.localScale;
		overFloor = transform.localPosition.y;
		Vector3 beginDeltaPos = Vector3.zero;
		var saveForeuler3DAngles = eulerOf3DObject;
		var saveForw = transform.forward;
		bool stoppedOutOfLimit = false;
		while (true)
		{
			doomed = false;
			collisionSnap = false;
			if(!glued)//чтобы не дергалось при вытаскиании (со стеной) к прямой стене
				transform.forward = saveForw;
			var mPos = MouseOrbit.FramedScreenMousePosition;
			// Shift constrains the mouse to a screen axis through the start position.
			if (HotKeysManager.ShiftDown)
				mPos = DragHelper.ProjectByScreenAxis(beginMPos, mPos, transform.position, true);
			MultiselectManager.stopSelect = true;
			if (URGui.in3D)
			{
				if (dragFromCatalog)
				{
					eulerOf3DObject = transform.eulerAngles;
					saveForeuler3DAngles = transform.eulerAngles;
				}
				DragLotIn3D(d);
			}
			else
			{
				tempLocalPosition = FUtilities.ScreenPointToPlanePos(mPos) + d;
				tempLocalPosition.y = overFloor;
				RaycastHit _hit;
				if (overfurnitureSnap && !HotKeysManager.ControlDown
					&& FUtilities.GetObjectHitInfoUnderMouse(null, out _hit, 1 << LayerMask.NameToLayer("Furniture")))
				{
					overFloor = tempLocalPosition.y = _hit.point.y;
				}
			}
			// Outside the allowed space, an existing object stops following the mouse and the loop
			// skips the rest of the frame. A release there ends the drag at the last valid spot
			// and sets stoppedOutOfLimit so the normal end-of-drag steps are skipped. A catalog
			// object keeps moving but is tinted with the wrong colour.
			if (SpaceLimiter.OutOfLimit(tempLocalPosition, false))
			{
				if (!dragFromCatalog)
				{
					yield return null;
					if ((InputVCR.handler.GetMouseButtonUp(0) || InputVCR.handler.GetMouseButtonDown(1)) || _mouseButt)
					{
						gameObject.layer = saveLayer;
						RestoreLayers();
						DoomPointsManager.StopDragLot();
						UpdateOF(thisTransform.localPosition.y);
						stoppedOutOfLimit = true;
						break;
					}
					else
					{
						continue;
					}
				}
				else
				{
					mt.SetColor("_Color", UGlobalParameters.handler.wrongColor);

				}
			}
			else
				ChooseColor();
			forwardHitted = false;
			rightHitted = false;
			raypos = new Vector3(tempLocalPosition.x, 0, tempLocalPosition.z);
			// Ctrl, Shift or disabled snaps place the object exactly where the mouse puts it and
			// skip all snapping.
			if (HotKeysManager.ControlDown || HotKeysManager.ShiftDown || !EditSettings.MoveSnaps)
			{
				overFloor = tempLocalPosition.y;
				transform.localPosition = tempLocalPosition;
				doomed = true;
			}
			else
			{
				// Hitting a "2DDoom" point takes that point's height and rotation, shifted by
				// shiftDoomyPos; the next line puts x and z back under the mouse.
				if (Physics.Raycast(CCamera.current.ScreenPointToRay(mPos), out doomhit, Mathf.Infinity, FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("2DDoom") })))
				{
					ApplyShiftCenter();
					transform.localPosition = doomhit.transform.position;
					transform.rotation = doomhit.transform.rotation;
					transform.Translate(shiftDoomyPos, Space.Self);
					doomed = true;
				}
				transform.localPosition = new Vector3(tempLocalPosition.x, transform.localPosition.y, tempLocalPosition.z);
				if (!doomed && !HotKeysManager.ControlDown && EditSettings.MoveSnaps)
				{
					bool breakUpdate;

					// Wall collision snapping may move and turn the transform. The snapped
					// position becomes the new working position.
					collisionSnap = DragManager.CollisionSnapping(transform, transform.localScale, wallLayerMask, out breakUpdate);
					tempLocalPosition = transform.localPosition;
					RaycastHit _rh;
					if (snapBySide && Physics.Raycast(CCamera.current.ScreenPointToRay(mPos), out _rh, 100, 1 << LayerMask.NameToLayer("3DMoveObjects")))
					{
						GameObject _go = _rh.collider.gameObject;
						var b = FUtilities.GetBoundsOfHierarchy(_go, false);
						Vector3 worldDiff = (_rh.point - _go.transform.position);
						Vector3 localDiff = _go.transform.InverseTransformDirection(worldDiff);
						var tB = FUtilities.GetBoundsOfHierarchy(instanceGO, false);
						// Places this object beside the object under the mouse. Its centre goes to
						// the other object's bounds centre, moved sideways by half the sum of the
						// widths toward the side that was hit, up so the tops line up, and back so
						// the backs line up. For widths 0.6 and 0.4 the offset is 0.5; for heights
						// 0.9 and 0.7 it is 0.1 up.
						tempLocalPosition = center = Matrix4x4.TRS(_go.transform.position, _go.transform.rotation, Vector3.one).MultiplyPoint(b.center)
							+ _go.transform.right * Mathf.Sign(localDiff.x) * (b.size.x + tB.size.x) * 0.5f
							+ _go.transform.up * (b.size.y - tB.size.y) * 0.5f
							- _go.transform.forward * (b.size.z - tB.size.z) * 0.5f
							- instanceGO.transform.TransformDirection(tB.center);
						overFloor = tempLocalPosition.y;
						Vector3 forwDir = _go.transform.forward, upDir = _go.transform.up;
						transform.rotation = Quaternion.LookRotation(forwDir, upDir);
						collisionSnap = true;
					}

					if (!dragFromCatalog && !rightHitted && !forwardHitted)
						tempLocalPosition += beginDeltaPos;
					// Ceiling snapping keeps the height that snapping produced instead of the
					// stored overFloor.
					if (snapToCeil && !overfurnitureSnap && !snapBySide)
					{
						overFloor = tempLocalPosition.y = transform.position.y;
					}
					tempLocalPosition.y = overFloor;
					transform.localPosition = tempLocalPosition;
					// A snapped object keeps its new facing; otherwise the rotation from the start
					// of the drag is restored.
					if (collisionSnap)
						eulerOf3DObject = transform.eulerAngles;
					else
						eulerOf3DObject = saveForeuler3DAngles;

					if (!lot.isComposite)
						Update3DScale(instanceGO);
				}

			}
			gameObject.SendMessage("OnDrag", SendMessageOptions.DontRequireReceiver);
			yield return null;
			if ((InputVCR.handler.GetMouseButtonUp(0) || InputVCR.handler.GetMouseButtonDown(1)) || _mouseButt)
			{
				break;
			}

		}

		// A drop out of limits already restored layers inside the loop. Otherwise the layers are
		// restored one frame after release, and a catalog object dropped over the UI or out of
		// limits is removed.
		if (!stoppedOutOfLimit)
		{
			yield return null;
			gameObject.layer = saveLayer;
			RestoreLayers();
			if (dragFromCatalog && (FUtilities.IsPointOnInterface() || IsOutOfLimit))
			{
				DestroyThis();
			}
			else
			{
				dragFromCatalog = false;
				DoomPointsManager.StopDragLot();
			}
		}
		// UpdateMyRoom also calls UpdateOF, so overFloor becomes relative to the room found here.
		// Holding Ctrl at the end discards any rotation that snapping applied.
		UpdateMyRoom();
		UpdateOF();
		if (HotKeysManager.ControlDown)
			eulerOf3DObject = saveForeuler3DAngles;


		Update3DRotation();
		if (!URGui.in3D && instanceGO != null)
			Update3DPosition(Vector3.zero);
		if (cloned)
		{
			ClipboardManager.AddToClipBoard(transform.localPosition - savePosC);
		}
		dragFromCatalog = false;
		isDragging = false;
		PostDrag();
		gameObject.SendMessage("UpdateConnectedObjects", SendMessageOptions.DontRequireReceiver);
	}
	
	private void DrawLineNavigation()
	{
		var tr = raypos - thisTransform.right * 100;
		var t = raypos + thisTransform.right * 100;
		var f = raypos + thisTransform.forward * 100;
		var b = raypos - thisTransform.forward * 100;
		
		GLDrawer.AddDrawer(delegate {
			GL.Begin(1);
			GL.Color(Color.white);
			GL.Vertex(tr);
			GL.Vertex(t);
			GL.Vertex(f);
			GL.Vertex(b);
			GL.End();
		});
	}

	/// <summary>
	/// Puts the centre on the hit point at the current height and moves the working position half
	/// of size along the normal, so a face touches the surface. With size 0.6 the centre ends 0.3
	/// from the wall. Returns the normal.
	/// </summary>
	private Vector3 GetNewDirection(float size, RaycastHit raycastHit)
	{
		center = new Vector3(raycastHit.point.x, transform.position.y, raycastHit.point.z);
		tempLocalPosition = center + raycastHit.normal * size * 0.5f;
		Vector3 dirnorm = raycastHit.normal;
		DI_hintSecondPos = raycastHit.point;
		return dirnorm;
	}

	/// <summary>
	/// Casts for a wall or furniture within glueCoef plus half of sideSize, scaled by haslfSizeK.
	/// hitted is set on any hit. The result is true only when the hit is on a wall layer and the
	/// collision is not perpendicular.
	/// </summary>
	private bool FindingCollisionsForSticking(Vector3 saveDirection, int wallLayerMask, bool perpendicularCollision, float sideSize, out RaycastHit hit, ref bool hitted, float haslfSizeK = 1f)
	{
		bool ret = false;
		if (FRayCastHit(new Ray(raypos, saveDirection), new Ray(raypos + Vector3.up * transform.position.y, saveDirection), UGlobalParameters.handler.glueCoef + sideSize * 0.5f * haslfSizeK, out hit, size))
		{
			hitted = true;

			int anotherHitMask = 1 << hit.collider.gameObject.layer;
			if ((anotherHitMask & wallLayerMask) == anotherHitMask && !perpendicularCollision)
			{
				ret = true;
			}
		}
		return ret;
	}

	public void MoveToNearestWall()
	{
		MoveToNearestWall(false);
	}

	/// <summary>
	/// Within half the depth plus 0.1, the back is checked before the front; a hit moves the object
	/// flush to that wall and turns forward to the wall normal. The sides are then checked, right
	/// before left, and the object is moved flush to the side that was hit.
	/// </summary>
	public void MoveToNearestWall(bool _changeforward)
	{
		RaycastHit mnwHit, mnwHit2;
		var pos = new Vector3(transform.position.x, 0, transform.position.z);
		if (Physics.Raycast(new Ray(pos, -transform.forward), out mnwHit, transform.localScale.z * 0.5f + nearWallFindDelta, FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("2DWalls") })))
		{
			if (mnwHit.transform.GetComponent<UFWallsPlan>() != null)
			{
				Vector3 pnt = mnwHit.point + transform.forward * transform.localScale.z * 0.5f;
				transform.position = new Vector3(pnt.x, transform.position.y, pnt.z);
				transform.forward = mnwHit.normal;
			}
		}
		else if (Physics.Raycast(new Ray(pos, transform.forward), out mnwHit, transform.localScale.z * 0.5f + nearWallFindDelta, FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("2DWalls") })))
		{
			if (mnwHit.transform.GetComponent<UFWallsPlan>() != null)
			{
				Vector3 pnt = mnwHit.point - transform.forward * transform.localScale.z * 0.5f;
				transform.position = new Vector3(pnt.x, transform.position.y, pnt.z);
				transform.forward = mnwHit.normal;
			}
		}
		pos = new Vector3(transform.position.x, 0, transform.position.z);
		if (Physics.Raycast(new Ray(pos, transform.right), out mnwHit2, transform.localScale.x * 0.5f + nearWallFindDelta, FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("2DWalls") })))
		{
			if (mnwHit2.transform.GetComponent<UFWallsPlan>() != null)
			{
				Vector3 pnt = mnwHit2.point - transform.right * transform.localScale.x * 0.5f;
				transform.position = new Vector3(pnt.x, transform.position.y, pnt.z);
				// With _changeforward on the right side, the object is turned so forward becomes
				// the wall normal and right becomes the old forward. It is then shifted by half of
				// depth minus width so the turned footprint still touches the wall.
				if (_changeforward) {
					pnt = mnwHit2.point - transform.right * transform.localScale.z * 0.5f;
					transform.position = new Vector3(pnt.x, transform.position.y, pnt.z);
					Vector3 _frw = transform.forward;
					transform.forward = mnwHit2.normal;
					transform.right = _frw;
					transform.position -= transform.right * (transform.localScale.z - transform.localScale.x) * 0.5f;
				}
			}
		}
		else if (Physics.Raycast(new Ray(pos, -transform.right), out mnwHit2, transform.localScale.x * 0.5f + nearWallFindDelta, FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("2DWalls") })))
		{
			if (mnwHit2.transform.GetComponent<UFWallsPlan>() != null)
			{
				Vector3 pnt = mnwHit2.point + transform.right * transform.localScale.x * 0.5f;
				transform.position = new Vector3(pnt.x, transform.position.y, pnt.z);
			}
		}

	}

	public void StopDraggingThis()
	{

	}

	/// <summary>
	/// After the drag, while the button stays held, the model or dummy keeps copying the
	/// transform's rotation.
	/// </summary>
	private IEnumerator DragFornitureFromCatalog(Vector3 d)
	{
		yield return DragFurniture(d, false, false);
		while (InputVCR.handler.GetMouseButton(0))
		{
			yield return null;
			if (instanceGO != null)
			{
				instanceGO.transform.eulerAngles = transform.eulerAngles;
			}
			else if (dummyFurniture != null)
			{
				dummyFurniture.transform.eulerAngles = transform.eulerAngles;
			}
		}
	}

	private void SelectThis()
	{
		if (MouseModeManager.currentMode != MouseMode.SelectAndMove)
			return;
		MultiselectManager.SetSelectWithUR(this);
	}

	/// <summary>
	/// First casts r1 against the n1 layer and Wall3D and returns that hit if there is one.
	/// Otherwise it casts r2 against n2, stepping up 0.05 per cast through the current height: for
	/// a height of 0.8 that is about 17 casts. Colliders smaller than a quarter of this object on
	/// any axis, or more than ten times its height, are skipped.
	/// </summary>
	public static bool FRayCastHit(Ray r1, Ray r2, float size, out RaycastHit hitInfo, Vector3 h)
	{
		return FRayCastHit(r1, r2, size, out hitInfo, "2DWalls", "Furniture", h);
	}
	
	public static bool FRayCastHit(Ray r1, Ray r2, float size, out RaycastHit hitInfo, string n1, string n2, Vector3 currSize)
	{
		RaycastHit hit = default(RaycastHit);
		RaycastHit hit2 = default(RaycastHit);
		if (Physics.Raycast(r1, out hit, size, FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer(n1), LayerMask.NameToLayer("Wall3D") })))
		{
			hitInfo = hit;
			return true;
		}
		float limitY = (r2.origin.y + currSize.y);
		var mask = FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer(n2) });
		while (r2.origin.y <= limitY)
		{
			if (Physics.Raycast(r2, out hit2, size, mask))
			{
				Vector3 colliderSize = hit2.collider.bounds.size;
				if (colliderSize.x < currSize.x*0.25f || colliderSize.y < currSize.y*0.25f || colliderSize.z < currSize.z * 0.25f || currSize.y * 10f < colliderSize.y)
				{
					r2 = new Ray(r2.origin + Vector3.up * 0.05f, r2.direction);
					continue;
				}
				hitInfo = hit2;
				return true;
			}
			else
			{
				r2 = new Ray(r2.origin + Vector3.up * 0.05f, r2.direction);
			}
		}
		hitInfo = default(RaycastHit);
		return false;
	}

	private void ClearAllMats()
	{
		_matsOfFurniture = new Dictionary<string, MatModContainer>();
		Debug.Log("Clear mats!");
	}

	/// <summary>
	/// Does nothing once destroyed; otherwise moves in 2D and then syncs the 3D model.
	/// </summary>
	public override void SimpleDrag(Vector3 translation) {
		if (thisTransform == null)
			return;
		base.SimpleDrag(translation);
		Update3D(Vector3.zero);
	}
	
	private void SetOptionsStartData()
	{
		gameObject.SendMessage("SetStartData", transform, SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// Waits without a time limit for the model to exist. Then, if a MaterialSetterGUI is present,
	/// it moves the camera above the model, aims at it and asks the GUI for a balloon.
	/// </summary>
	private System.Collections.IEnumerator WaitForInstanceGO()
	{
		while (instanceGO == null)
		{
			yield return null;
		}
		MaterialSetterGUI mat = FindObjectOfType(typeof(MaterialSetterGUI)) as MaterialSetterGUI;
		if (mat != null && instanceGO != null)
		{
			CCamera.current.transform.position = new Vector3(instanceGO.transform.position.x, CCamera.current.transform.position.y, instanceGO.transform.position.z);
			CCamera.current.transform.LookAt(transform);
			CCamera.current.SendMessage("MoveTargetToPos", transform.position, SendMessageOptions.DontRequireReceiver);
			mat.SendMessage("CreateBaloonForGO", instanceGO, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Zeroes y so only horizontal offset is used. It takes a snapshot before the drag and adds
	/// selection commands first. If the state changed, the change and the selection are stored as
	/// one undo step; if nothing changed, no undo entry is made.
	/// </summary>
	private IEnumerator DragActivator(Vector3 d)
	{
		d.y = 0f;
		URChangePOPObj fm = new URChangePOPObj(this);
		URList urs = new URList();
		URList sels = new URList(MultiselectManager.CheckAddSelect(this, true, true, false), false);
		urs.Add(sels);
		yield return StartCoroutine(DragFurniture(d, urs));
		fm.UpdateNewState();
		if (fm.HasChanges())
		{
			ICommand res = fm;
			if (urs.commands != null)
			{
				urs.Add(fm);
				res = urs;
			}
			UndoRedo.InsertIntoUndoRedo(res);
		}
		StopDraggingThis();
	}

	/// <summary>
	/// Divides the 2D scale by the lot size to get the model's scale. Any zero lot dimension
	/// returns one, which avoids dividing by zero. For a lot of 1×0.8×0.5 and a scale of 2×0.8×0.5
	/// the result is (2,1,1), or (-2,1,1) when mirrored.
	/// </summary>
	private Vector3 GetScaleObject()
	{
		if (lot.size.x == 0 || lot.size.y == 0 || lot.size.z == 0)
			return Vector3.one;
		Vector3 lotsize = lot.size;
		Vector3 myscale = thisTransform.localScale;
		return new Vector3((mirrored ? -1f : 1f) * myscale.x / lotsize.x, myscale.y / lotsize.y, myscale.z / lotsize.z);
	}

	/// <summary>
	/// Axis-aligned bounds around the rotated footprint at the pivot height. A 1×0.5 footprint
	/// turned 45° comes out about 1.06 wide. With applyY the top corners are added, or the bottom
	/// ones when DummyShiftToDown is set.
	/// </summary>
	public Bounds GetBounds(bool applyY = false)
	{
		Vector3 halfSize = thisTransform.localScale * 0.5f;
		Bounds ret = new Bounds(thisTransform.localPosition, Vector3.zero);
		ret.Encapsulate(thisTransform.localPosition + thisTransform.forward * halfSize.z + thisTransform.right * halfSize.x);
		ret.Encapsulate(thisTransform.localPosition + thisTransform.forward * halfSize.z - thisTransform.right * halfSize.x);
		ret.Encapsulate(thisTransform.localPosition - thisTransform.forward * halfSize.z + thisTransform.right * halfSize.x);
		ret.Encapsulate(thisTransform.localPosition - thisTransform.forward * halfSize.z - thisTransform.right * halfSize.x);
		if (applyY)
		{
			Vector3 dy = thisTransform.up * halfSize.y;
			if (DummyShiftToDown)
			{
				dy = -thisTransform.up * halfSize.y;
			}
			ret.Encapsulate(thisTransform.localPosition + thisTransform.forward * halfSize.z + thisTransform.right * halfSize.x + dy);
			ret.Encapsulate(thisTransform.localPosition + thisTransform.forward * halfSize.z - thisTransform.right * halfSize.x + dy);
			ret.Encapsulate(thisTransform.localPosition - thisTransform.forward * halfSize.z + thisTransform.right * halfSize.x + dy);
			ret.Encapsulate(thisTransform.localPosition - thisTransform.forward * halfSize.z - thisTransform.right * halfSize.x + dy);
		}
		return ret;
	}
	
	IEnumerator InstanceGoWithDelay()
	{
		yield return null;
		yield return null;
		yield return null;
		yield return StartCoroutine(InstanceGO());
	}

	public override bool Loading {
		get {
			return instanceInProcess;
		}
	}
	
	bool instanceInProcess = false;
	public bool loaded = false;

	public IEnumerator InstanceGO()
	{
		yield return null;
		yield return StartCoroutine(InstanceGO(Vector3.zero));
	}

	/// <summary>
	/// Does nothing when there is no model. Destroy takes effect at the end of the frame;
	/// InstanceGO waits one frame first, so it then sees no model and loads a new one.
	/// </summary>
	public void Destroy3AndInstantiate()
	{
		if (instanceGO == null)
			return;
		Destroy(instanceGO);
		if(URGui.in3D)
			StartCoroutine(InstanceGO());
	}

	/// <summary>
	/// 0 for SVG lots, which are also marked loaded as a side effect; -1 while loading; 1 when a
	/// model is needed; 0 when one exists.
	/// </summary>
	public int shouldInstantiateGO
	{
		get
		{
			if (lot != null && lot.IsSvg) {
				loadMatProgress = 1;
				loaded = true;
				return 0;
			}
			if (instanceInProcess)
				return -1;
			if (instanceGO == null)
				return 1;
			return 0;
		}
	}

	/// <summary>
	/// SVG lots have no model and are marked loaded. Duplicate calls during a load return at once.
	/// When a model already exists it is just re-placed through ActivateInstanceGO. Otherwise a
	/// dummy is built, the method waits until setsSetuped is true, and then the composite or real
	/// loader starts; its completion action removes the dummy and clears instanceInProcess.
	/// </summary>
	public IEnumerator InstanceGO(Vector3 offset)
	{
		if (lot != null && lot.IsSvg) {
			loadMatProgress = 1;
			loaded = true;
			yield break;
		}
		if (instanceInProcess)
			yield break;
		instanceInProcess = true;
		if (instanceGO == null)
		{
			// An old dummy is destroyed and one frame is waited before building the new one.
			if (dummyFurniture != null)
			{
				Destroy(dummyFurniture);
				yield return null;
			}
			dummyFurniture = new GameObject();//куб заглушка
			if(myFloor != null)
				myFloor.Place3DObjectUnderThis(dummyFurniture);
			dummyFurniture.name = "dummyFurniture";
			dummyFurniture.transform.rotation = Quaternion.Euler(eulerOf3DObject);
			dummyFurniture.transform.localScale = transform.localScale;
			float k = 1;
			// Objects that hang down get a negative direction factor so the placeholder outline
			// extends below the pivot.
			if (transform.gameObject.HasComponent<DummyShiftToDown>())
			{
				k = -1f;
			}
			if (!CApplication.IsStandForServer)
				dummyFurniture.AddComponent<OBBDrawer>().dirKof = k;
			dummyFurniture.transform.localPosition = transform.localPosition + offset;
			//объект еще не загружен, поэтому не будет вычислятся дельта позиция
			while (!setsSetuped)
			{
				yield return null;
			}
			if (!DisableDownloadAndInstantiate3D)
			{
				if (this.lot.isComposite)
				{
					CommonHelper.RunCoroutine(LoadAndInstanceCompositeObject(offset), new Action(() => {
						if (dummyFurniture != null)
							Destroy(dummyFurniture);//убираем куб, вместо 3д объекта
						instanceInProcess = false;
						if (instanceGO != null)
						{
							ActivateInstanceGO(!HiddenByGroup);
							ApplyVRLIghts();
						}
					}));
				}
				else
				{
					CommonHelper.RunCoroutine(LoadAndInstanceRealObject(offset), new Action(() => {
						if (dummyFurniture != null)
							Destroy(dummyFurniture);//убираем куб, вместо 3д объекта
						instanceInProcess = false;
						if (instanceGO != null)
						{
							ActivateInstanceGO(!HiddenByGroup);
							ApplyVRLIghts();
						}
					}));
				}
			}
			else
			{
				// Loading is disabled, so the object is marked finished and keeps its placeholder.
				instanceInProcess = false;
				loaded = true;////грузить не будем, но поставим что загружено
			}
		}
		else
			ActivateInstanceGO(offset);
	}
	/// <summary>
	/// Turns colliders on, re-places non-composite models, tells the model to reinstall, removes
	/// the dummy and reapplies the mirror sign.
	/// </summary>
	public void ActivateInstanceGO(Vector3 offset)
	{
		if (instanceGO == null)
			return;
		ActivateColliders(true);
		if(!lot.isComposite)
			Update3D(offset);
		instanceGO.SendMessage("Reinstall", SendMessageOptions.DontRequireReceiver);
		if (dummyFurniture != null)
		{
			Destroy(dummyFurniture);//убираем куб, вместо 3д объекта
		}
		instanceInProcess = false;
		UpdateMirror3D();
	}

	public void ShowInstancedGO()
	{
		if (instanceGO != null)
		{
			instanceGO.SetActive(true);
		}
	}

	public void HideInstancedGO()
	{
		if (instanceGO != null)
		{
			HighlightManager.Dislight(null);
			instanceGO.SetActive(false);
		}

	}

	/// <summary>
	/// Sets only the sign of the model's x scale from mirrored and keeps its magnitude. If the
	/// model is selected in 3D, the control gizmo is retargeted.
	/// </summary>
	private void UpdateMirror3D()
	{
		if (instanceGO == null)
			return;
		instanceGO.transform.localScale = new Vector3(
			(mirrored ? -1f : 1f) * Mathf.Abs(instanceGO.transform.localScale.x),
			instanceGO.transform.localScale.y,
			instanceGO.transform.localScale.z);
		if (Controls3DManager.selectedObject == instanceGO)
		{
			Controls3DManager.handler.control3dGUI.SetTarget();
		}
	}

	public override void Update3D()
	{
		base.Update3D();
		Update3D(Vector3.zero);
	}

	/// <summary>
	/// The model gets position, rotation and scale, then the delta2D_3D shift in its own space. The
	/// dummy gets position and rotation only and keeps the scale it was created with.
	/// </summary>
	public void Update3D(Vector3 offset)
	{
		if (instanceGO != null)
		{
			Update3D(instanceGO, offset, true);
			instanceGO.transform.Translate(delta2D_3D, Space.Self);
		}
		else
			Update3D(dummyFurniture, offset, false);
	}

	private void Update3D(GameObject go, Vector3 offset, bool updateScale)
	{
		if (go == null)
			return;
		go.transform.localPosition = base.transform.localPosition + offset;
		go.transform.rotation = Quaternion.Euler(eulerOf3DObject);
		// Composite models are sized by their builder, not by scale.
		if (!updateScale || lot.isComposite)
			return;
		Vector3 s = GetScaleObject();
		if (!go.transform.localScale.Equals(s))
			go.transform.localScale = s;
	}

	public void UpdateCompositeSize()
	{
		if (!lot.isComposite || instanceGO == null)
			return;
		instanceGO.transform.localScale = Vector3.one;
		instanceGO.SendMessage("SetRootNonZeroSize", transform.localScale, SendMessageOptions.DontRequireReceiver);
		BuildSnapPoints();
	}

	/// <summary>
	/// Reverse of Update3D: the 2D transform follows the model. The wall-parts cache is reset
	/// because the model has moved.
	/// </summary>
	public override void Update2DFrom3D()
	{
		if (instanceGO == null)
			return;
		Update2DFrom3D(instanceGO.transform.localPosition, instanceGO.transform.localEulerAngles);
		ResetNearWallPartsCache();
	}

	public void ResetNearWallPartsCache()
	{
		cacheNearWallParts = null;
	}

	public void Update2DFrom3D(Vector3 pos, Vector3 eul)
	{
		// The 2D transform keeps yaw only. overFloor takes the raw local y, and the delta2D_3D
		// shift is undone.
		transform.rotation = Quaternion.AngleAxis(eul.y, Vector3.up);//только по y
		transform.localPosition = pos;
		overFloor = transform.localPosition.y;
		transform.Translate(-delta2D_3D, Space.Self);
		if (inGroup && myGroup != null)
			myGroup.UpdateSize();
	}

	/// <summary>
	/// Changes eulerOf3DObject only. The model turns on the next Update3D or Update3DRotation.
	/// </summary>
	public override void Update3DRotation(Quaternion dRot)
	{
		Update3DPosition(Vector3.zero);
		eulerOf3DObject = (dRot * Quaternion.Euler(eulerOf3DObject)).eulerAngles;
	}

	/// <summary>
	/// Unlike Update3D, both the model and the dummy are moved.
	/// </summary>
	public override void Update3DPosition(Vector3 offset)
	{
		if (instanceGO != null)
		{
			Update3DPosition(instanceGO, offset);
			instanceGO.transform.Translate(delta2D_3D, Space.Self);
		}
		Update3DPosition(dummyFurniture, offset);
	}

	private void Update3DPosition(GameObject go, Vector3 offset)
	{
		if (go == null)
			return;
		go.transform.localPosition = base.transform.localPosition + offset;
	}

	private void Update3DRotation()
	{
		if (instanceGO != null)
		{
			Update3DRotation(instanceGO);
			return;
		}
		Update3DRotation(dummyFurniture);
	}

	private void Update3DRotation(GameObject go)
	{
		if (go == null)
			return;
		go.transform.rotation = Quaternion.Euler(eulerOf3DObject);
	}

	private void Update3DScale(GameObject go)
	{
		if (go == null)
			return;
		Vector3 s = GetScaleObject();
		if (!go.transform.localScale.Equals(s))
			go.transform.localScale = s;
	}

	/// <summary>
	/// A composite model is rebuilt at the 2D size, and the 2D scale is then taken from the rebuilt
	/// model's bounds.
	/// </summary>
	private void Update3DScaleSimple()
	{
		if (lot.isComposite)
		{
			UpdateCompositeSize();
			thisTransform.localScale = FUtilities.GetBoundsOfHierarchy(instanceGO).size;
			return;
		}
		Update3DScale(instanceGO);
	}

	/// <summary>
	/// In 3D the model's full rotation is kept; in 2D only the transform's angles are used.
	/// </summary>
	public override void UpdateEulerFor3D()
	{
		if (instanceGO != null && URGui.in3D)
			eulerOf3DObject = instanceGO.transform.eulerAngles;
		else
			UpdateEulers();
		gameObject.SendMessage("UpdateConnectedObjects", SendMessageOptions.DontRequireReceiver);
	}
	
	public void UpdateEulers()
	{
		eulerOf3DObject = base.transform.eulerAngles;
	}

	public void UpdateSizes()
	{
		UpdateEulers();
	}

	float loadObjProgress = 0f, loadMatProgress = 0f;
	/// <summary>
	/// Average of model and material progress: with the model loaded and materials pending it reads
	/// 0.5.
	/// </summary>
	public float LoadProgress
	{
		get
		{
			return (loadObjProgress + loadMatProgress) * 0.5f;
		}
	}

	public PoolableObjectsHelper Helper { get; set; }
	
	/// <summary>
	/// Offset from the 2D transform to the model, applied in the model's local space. The composite
	/// loader sets it from bounds; MirrorObject negates its x.
	/// </summary>
	Vector3 delta2D_3D = Vector3.zero;

	/// <summary>
	/// Loads a non-composite model. Every early exit marks the object loaded and both progress
	/// values 1, so waiting code does not hang. After each yield it checks whether this component
	/// was destroyed meanwhile.
	/// </summary>
	private IEnumerator LoadAndInstanceRealObject(Vector3 offset)
	{
		if (this == null || this.transform == null)
			yield break;
		loadMatProgress = loadObjProgress = 0f;
		if (this.lot == null)
		{
			loaded = true;
			if (dummyFurniture != null)
				Destroy(dummyFurniture);
			loadMatProgress = loadObjProgress = 1f;
			yield break;
		}
		yield return  StartCoroutine( this.lot.LoadObjects());
		if (this == null || this.transform == null)
			yield break;
		if (lot.sourceGO == null)
		{
			loaded = true;
			if (dummyFurniture != null)
				Destroy(dummyFurniture);
			loadMatProgress = loadObjProgress = 1f;
			yield break;
		}
		loadObjProgress = 1f;
		Debug.LogFormat("Instance model {0} from {1}", name, this.lot.unity3dURL);

		GameObject tempGO = null;
		// The model is created at the world position with the 3D rotation, then placed under the
		// floor and given the local 2D position.
		yield return LoadManager.InstantiateGameObject(this.lot, transform.position + offset, Quaternion.Euler(eulerOf3DObject), (res) => tempGO = res, this);
		if (tempGO == null || myFloor == null) {
			loaded = true;
			if (this.dummyFurniture != null)
				Destroy(this.dummyFurniture);
			loadMatProgress = loadObjProgress = 1f;
			yield break;
		}
		myFloor.Place3DObjectUnderThis(tempGO);
		tempGO.transform.localPosition = transform.localPosition + offset;
		var anim = tempGO.GetComponentInChildren<Animation>();
		if (anim != null && anim.GetClipCount() > 0)
		{
			tempGO.TryAddComponent<AnimationPlayer>().curentAnimation = anim;
		}
		if (mirrored)
			tempGO.name = tempGO.name + "_MIRRORED";

		var colls = tempGO.GetComponentsInChildren<Collider>();
		foreach (var item in colls)
		{
			item.enabled = true;
		}
		// Only the root is put on the pickable layer here. Non-editable objects then move the root
		// and its direct children to Ignore Raycast 3D and lose their click hints.
		tempGO.layer = LayerMask.NameToLayer("3DMoveObjects");
		if (!canBeEdited && UGlobalParameters.DisableEditInFlatFurniture)
		{
			foreach (Transform tc in tempGO.transform)
			{
				tc.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast 3D");
			}
			tempGO.layer = LayerMask.NameToLayer("Ignore Raycast 3D");
			var _shows= tempGO.GetComponentsInChildren<ShowHintClickMe>();
			for (int i = 0; i < _shows.Length; i++)
			{
				Destroy(_shows[i]);
			}
		}
		yield return null;//чтобы один объект не перекрывал другой wait for end of frame
		if (this == null || this.transform == null || tempGO == null)
			yield break;

		// Scale is applied after waiting one frame, and only if neither this component nor the
		// model was destroyed meanwhile.
		tempGO.transform.localScale = GetScaleObject();
		if (dummyFurniture != null)
		{
			Destroy(dummyFurniture);//убираем куб, вместо 3д объекта
		}

		// Back-links let clicks on the model reach this object: Reference22D points at the 2D
		// object, ShowHintClickMe points at the model, and POPObjectPart points at this component.
		tempGO.AddComponent<Reference22D>().object2D = gameObject;

		SetupNonTransparentReflect(tempGO);
		if (tempGO.GetComponent<ShowHintClickMe>() == null)
			tempGO.AddComponent<ShowHintClickMe>().forGO = tempGO;
		Extensions.AddComponentIfNotExists<POPObjectPart>(tempGO).myPObject = this;
		UpdateMyRoom();
		
		tempGO.SendMessage("GenerateObject", this.lot, SendMessageOptions.DontRequireReceiver);
		this.lot.ApplyModifiers3D(tempGO);
		
		SendMessage("SendTagsToMatS", tempGO, SendMessageOptions.DontRequireReceiver);
		// The model is published to instanceGO after placement and linking. Sub-furniture is
		// attached next because AddSubFurniture looks up options on instanceGO.
		instanceGO = tempGO;
		MaterialsManager.SetupRealShadersByMatName(instanceGO);
		if (fsSubFurnitures != null)
		{
			for (int i = 0; i < fsSubFurnitures.Count; i++)
			{
				AddSubFurniture(fsSubFurnitures[i].optionId,CatalogObjectStatic.FindLotById( fsSubFurnitures[i].lot.id));
			}
		}
		var ap = instanceGO.GetComponent<AnimationPlayer>();
		if (ap != null)
		{
			yield return null;
			yield return null;
			// The "do" animation is force-played when doState is set and the model starts closed,
			// or when doState is clear and the model starts open.
			if (ap.defaultIsClose && doState)
			{
				instanceGO.SendMessage("PlayForwForce", "do", SendMessageOptions.DontRequireReceiver);
			}
			if (!ap.defaultIsClose && !doState)
			{
				instanceGO.SendMessage("PlayForwForce", "do", SendMessageOptions.DontRequireReceiver);
			}
			yield return null;
		}
		yield return null;
		this.lot.UpdateSetsByGo(instanceGO);
		if (instanceGO == null)
			yield break;
		
		string lightsConfigJson;
		if (TryGetValueFromModifers("ConfigureLights", out lightsConfigJson))//для SetupLights нужны лоты лампочек чтобы получить их префабы, те загружаются асинхронно
		{
			var lotIds = GetBulbsLotIds();
			if (lotIds.Count > 0)
				yield return CatalogObjectStatic.GetLotsByIds(lotIds, null, null, true, null);//загружаем лоты
			if (instanceGO == null)
				yield break;
			yield return SetupLights(instanceGO, lightsConfigJson, this.lot);
		}
		// Waits for the material coroutine's completion action, then stops if the model has been
		// destroyed meanwhile.
		MaterialsSetuped = false;
		CommonHelper.RunCoroutine(SetupMatsTo(instanceGO), new Action(() => MaterialsSetuped = true));
		while(!MaterialsSetuped)
			yield return null;
		if (instanceGO == null)
			yield break;
		ApplyLightColor();
		loadMatProgress = 1f;
		loaded = true;

		bool light_enable = GetOptionEnableLight(true);

		if (LightSettingsData != null)
		{
			LightSettingsData.ApplyChangesToBulbs();
		}

		// b_IsFloorable adds "_floor" to the model and its direct children's names.
		bool isFloorable = GetOption("b_IsFloorable", false);
		if (isFloorable)
		{
			instanceGO.name = string.Format("{0}_floor", instanceGO.name);
		}
		foreach (Transform childGO in instanceGO.transform)
		{
			Behaviour _bh = childGO.gameObject.GetComponent("Halo") as Behaviour;
			if (_bh != null)
			{
				_bh.enabled = light_enable;
			}
			//переименования для пола. Для того чтобы можно было закрывать двери и т.п. на основе загрузки пола
			if (isFloorable)
			{
				childGO.name = string.Format("{0}_floor", childGO.name);
			}
		}



		// Every Light in the model gets the c_LightColor option and starts disabled; Halo
		// components follow the light option.
		var lights = instanceGO.GetComponentsInChildren<Light>();
		if (lights.Length > 0)
		{
			Color lightcolor = (Color)GetOption("c_LightColor", Color.white);
			for (int l = 0; l < lights.Length; l++)
			{
				lights[l].color = lightcolor;
				lights[l].enabled = false;

				Behaviour _bh = lights[l].gameObject.GetComponent("Halo") as Behaviour;
				if (_bh != null)
				{
					_bh.enabled = light_enable;
				}
			}
		}
		
		// VR marker models lose their MaterialSetter and get fixed names built from the floor
		// index and id.
		if (this.lot.HasModifier("VRStairPortal"))
		{
			instanceGO.TryRemoveComponent<MaterialSetter>();
			instanceGO.name = string.Format("VRStairPortal_{0}_{1}", myFloor.myFlat.IndexOfFloor(myFloor), id);
		}
		if (this.lot.HasModifier("VRStartPosition"))
		{
			instanceGO.TryRemoveComponent<MaterialSetter>();
			instanceGO.name = "VRStartPosition";
		}
		BuildSnapPoints();
	}

	/// <summary>
	/// The configuration maps light names to item types to data. Distinct non-empty lotId values of
	/// "lightbulb" entries are collected. A missing or unreadable configuration gives an empty
	/// list.
	/// </summary>
	private List<string> GetBulbsLotIds()
	{
		var lotIds = new List<string>();
		string s;
		if (!TryGetValueFromModifers("ConfigureLights", out s))
			return lotIds;
		Hashtable lightsConfig = JSON.JsonDecodeH(s);
		if (lightsConfig == null)
		{
			Debug.LogWarningFormat("Error deserialize ConfigureLights from lot {0}", lot.id);
			return lotIds;
		}
		foreach (string lname in lightsConfig.Keys)
		{
			Hashtable lls = lightsConfig[lname] as Hashtable;
			if (lls == null)
				continue;
			foreach (string itemType in lls.Keys)
			{
				Hashtable hData = lls[itemType] as Hashtable;
				if (hData == null)
					continue;
				if (itemType != "lightbulb")
					continue;
				string lid = hData.TryGetString("lotId", "");
				if (!string.IsNullOrEmpty(lid))
				{
					lotIds.AddIfNotContains(lid);
				}
			}
		}
		return lotIds;
	}

	/// <summary>
	/// For each configured light name it collects objects whose names contain "lightdum_" plus that
	/// name and builds one light assembly for them. The first dummy receives the assembly; each
	/// later dummy receives a copy whose BulbContainer is initialised and registered. With three
	/// dummies that is one original and two copies. If no dummy takes it, the assembly is
	/// destroyed.
	/// </summary>
	public IEnumerator SetupLights(GameObject go, string data, Lot lot)
	{
		Hashtable lightsConfig = JSON.JsonDecodeH(data);
		if (lightsConfig == null)
		{
			Debug.LogWarningFormat("Error deserialize ConfigureLights from lot {0}", lot.id);
			yield break;
		}
		foreach (string lname in lightsConfig.Keys)
		{
			List<GameObject> currLgos = null;
			CUtility.CollectObjectByContainsName(go, string.Format("lightdum_{0}", lname), ref currLgos);

			if (currLgos == null)
			{
				Debug.LogWarningFormat("Then configure lights \"lightdum_{0}\" not found for lot {1}", lname, lot.id);
				continue;
			}

			Hashtable lls = lightsConfig[lname] as Hashtable;

			if (lls == null)
				continue;
			GameObject goL = null;
			Vector3 pos = Vector3.zero, eul = Vector3.zero;
			yield return ConfigureLight(go, lls, (gL, p, e) => { goL = gL; pos = p; eul = e; });

			bool noLampPlaced = true;
			for (int iLampc = 0; iLampc < currLgos.Count; iLampc++)
			{
				if (currLgos[iLampc] != null)
				{
					if (iLampc > 0)//если нужно скопировать группа ламп
					{
						goL = Instantiate(goL);
						BulbContainer _bc = goL.GetComponentInChildren<BulbContainer>();
						if (_bc != null)
						{
							_bc.Init(go);
							if (LightSettingsData == null)
							{
								LightSettingsData = new LightSettings(this, LightSourceType.None);
							}
							LightSettingsData.AddBulb(_bc);
						}
					}
					goL.name = "Light";
					goL.transform.parent = currLgos[iLampc].transform;
					goL.transform.localPosition = pos;
					goL.transform.localEulerAngles = eul;
					goL.transform.localScale = Vector3.one;
					noLampPlaced = false;
				}
			}
			if (noLampPlaced)
				Destroy(goL);
			currLgos = null;
		}
	}
	
	/// <summary>
	/// Builds a "Light" object placed by the "position" and "euler" entries. A "uLight" entry adds
	/// a Light component. A "lightbulb" entry loads the bulb model and adds a BulbContainer whose
	/// intensity, angle and colour come from this lot's InitParameters, defaulting to 710, 90 and
	/// white. A bulb with its own RuntimeLight is configured recursively; recursion stops after
	/// iteration 5.
	/// </summary>
	private IEnumerator ConfigureLight(GameObject go, Hashtable lls, System.Action<GameObject, Vector3, Vector3> callback, bool createLightSettingsData = true, int iteration = 0)
	{
		if (iteration > 5)
			yield break;
		if (lls == null)
			yield break;
		Vector3 pos = Extensions.ParseVector(lls.TryGetValue("position", "(0.0,0.0,0.0)").ToString());
		Vector3 eul = Extensions.ParseVector(lls.TryGetValue("euler", "(0.0,0.0,0.0)").ToString());
		GameObject goL = new GameObject("Light");
		goL.transform.localPosition = pos;
		goL.transform.localEulerAngles = eul;

		foreach (string itemType in lls.Keys)
		{
			Hashtable hData = lls[itemType] as Hashtable;
			if (hData == null)
				continue;
			if (itemType == "uLight")
				AddULite(goL, hData);
			if (itemType == "lightbulb")
			{
				string lotId = hData.TryGetString("lotId", null);
				Lot lotBulb = CatalogObjectStatic.FindLotById(lotId);
				if (lotBulb != null)
				{
					GameObject goBulb = null;
					yield return lotBulb.InstantiateGo(res => goBulb = res);
					if (goBulb != null)
					{
						BulbContainer _bc= goBulb.AddComponent<BulbContainer>();

						Hashtable initParams = JSON.JsonDecodeH(lot.Get2DModifierValue("InitParameters", ""));
						if (initParams != null)
						{
							_bc.intensity = initParams.TryGetFloat("intensity", 710f);
							_bc.angle = initParams.TryGetFloat("angle", 90f);
							_bc.lightColor = initParams.TryGetColorOrTemp("color", Color.white).gamma;
						}
						_bc.transform.SetParent(goL.transform);
						_bc.transform.localPosition = Vector3.zero;
						_bc.transform.localRotation = Quaternion.identity;
						_bc.Init(go);
						string lightsConfigLotjson;
						if (lotBulb.TryGetValueFromModifers("RuntimeLight", out lightsConfigLotjson))//может контейнер в контейнере
						{
							GameObject _goL = null;
							Vector3 _pos = Vector3.zero, _eul = Vector3.zero;
							// Nested bulbs are configured with createLightSettingsData false, so
							// only top-level bulbs are added to LightSettingsData.
							yield return ConfigureLight(goBulb, JSON.JsonDecodeH(lightsConfigLotjson), (gL, p, e) => { _goL = gL; _pos = p; _eul = e; }, false, iteration + 1);
							_goL.transform.parent = goBulb.transform;
							_goL.transform.localPosition = _pos;
							_goL.transform.localEulerAngles = _eul;
						}
						if (createLightSettingsData)
						{
							if (LightSettingsData == null)
							{
								LightSettingsData = new LightSettings(this, LightSourceType.None);
							}
							LightSettingsData.AddBulb(_bc);
						}
					}
				}
			}
		}
		callback?.Invoke(goL, pos, eul);
	}

	/// <summary>
	/// Defaults are a Point light with range 1, spot angle 120, colour black and intensity 1, left
	/// disabled. An unknown type name makes Enum.Parse throw.
	/// </summary>
	private void AddULite(GameObject target, Hashtable hLight)
	{
		Light _lc = target.AddComponent<Light>();

		_lc.type = (LightType)System.Enum.Parse(typeof(LightType), hLight.TryGetValue("type", "Point").ToString());
		_lc.range = hLight.TryGetFloat("range", 1f);
		_lc.spotAngle = hLight.TryGetFloat("spotAngle", 120f);
		Vector3 col = Extensions.ParseVector(hLight.TryGetValue("color", "(0.0,0.0,0.0)").ToString());
		_lc.color = new Color(col.x, col.y, col.z);
		_lc.intensity = hLight.TryGetFloat("intensity", 1f);
		_lc.enabled = false;
	}

	/// <summary>
	/// Fetches the units and sorts them by alias. Element 0 is the root box, which the composite
	/// loader builds, so the loop starts at 1. The part after the first underscore of an alias
	/// names the dummy slot; an alias without an underscore throws. For group units, a saved
	/// s_GroupID choice that is a member of the group is used. Otherwise the first resolvable
	/// member is chosen and saved. The modifiers then create the option objects and fill spec data.
	/// </summary>
	public IEnumerator PrepareToInstantiateCompositeObject()
	{
		if (lot.unitsIds == null)
			yield break;
		yield return StartCoroutine( CatalogObjectStatic.SearchElements(lot.unitsIds));
		List<Element> elems = FabricatorManager.GetElementsByIds(lot.unitsIds);
		if (elems.Count <= 0)
		{
			Debug.LogError("Composite object contains 0 units!");
			yield break;
		}
		elems.Sort(delegate(Element a, Element b) { return a.alias.CompareTo(b.alias); });
		fbComponents = new List<FurnitureBuilder.FurnitureComponent>();
		fbGroups = new Dictionary<string, Element>();

		for (int i = 1; i < elems.Count; i++)
		{
			if (elems[i].isGroup)
			{
				string t = elems[i].alias.Split('_')[1];
				Debug.Log("TYPE for search: " + t + " from group: " + elems[i].id);

				string	selEl = GetOption("s_GroupID_" + t, "0");
				if (selEl != "0" && (elems[i].elementsIds.Contains(selEl)))
				{
					var el = FabricatorManager.GetElementById(selEl);
					if (el != null)
					{
						Debug.Log(string.Format("Add comp {0}", t));
						var fc = new FurnitureBuilder.FurnitureComponent();
						fc.dummyName = t;
						fc.component = el.sourceGO;
						fc.unit = el;
						fc.isUpdated = true;
						fbComponents.Add(fc);
						Debug.Log("Added1: " + selEl);
					}
				}

				// Only the first group seen for each slot type is registered. A saved choice of
				// "0" means none, so the first member is picked and written back as the option.
				if (!fbGroups.ContainsKey(t))
				{
					fbGroups.Add(t, elems[i]);

					if (selEl == "0")
					{

						for (int j = 0; j < elems[i].elementsIds.Count; j++)
						{
							var el = FabricatorManager.GetElementById(elems[i].elementsIds[j]);
							if (el != null)
							{
								Debug.Log(string.Format("Add comp [{1}]{0}", t,elems[i].elementsIds[j]));
								var fc = new FurnitureBuilder.FurnitureComponent();
								fc.dummyName = t;
								fc.component = el.sourceGO;
								fc.unit = el;
								fc.isUpdated = true;
								fbComponents.Add(fc);
								SetOption("s_GroupID_" + t, elems[i].elementsIds[j]);
								break;
							}
							else
								Debug.LogErrorFormat("Error get element {0}", elems[i].elementsIds[j]);
						}
					}
				}
			}
			else
			{
				string t = elems[i].alias.Split('_')[1];
				Debug.Log(string.Format("Add comp {0}", t));
				var fc = new FurnitureBuilder.FurnitureComponent();
				fc.dummyName = t;
				fc.component = elems[i].sourceGO;
				fc.unit = elems[i];
				fc.isUpdated = true;
				fbComponents.Add(fc);
			}
		}

		UpdateSpecComponents(fbComponents);
		
		if (lot.HasModifier("evLightSetupOption"))
		{
			lightSetupObj = new fo_LightSetup(GetOption("s_LightSetup", string.Empty));
			UpdateCompositeSpecData("light", lightSetupObj.bDownLightEnable || lightSetupObj.bUpLightEnable);
		}

		// Modifier values are comma lists; an entry that fails to parse becomes 0. The saved
		// option index selects which value goes into the spec data, for example index 1 of
		// "0.1,0.15" gives 0.15.
		if (lot.HasModifier("evSocleOption"))
		{
			string strs = lot.Get2DModifierValue("evSocleOption");
			float[] f = null;
			if (!string.IsNullOrEmpty(strs))
			{
				string[] sstrs = strs.Split(',');
				if (sstrs != null && sstrs.Length > 0)
				{
					f = new float[sstrs.Length];
					for (int j=0;j<sstrs.Length;j++)
					{
						float.TryParse(sstrs[j], out f[j]);
					}
					socleHeightObj = new fo_SocleHeight(GetOption("i_SocleHeight", 0), f);
					UpdateCompositeSpecData("socleHeight", f[socleHeightObj.idxOfHeight]);
				}
			}
		}

		if (lot.HasModifier("evTabletopOption"))
		{
			string strs = lot.Get2DModifierValue("evTabletopOption");
			float[] f = null;
			if (!string.IsNullOrEmpty(strs))
			{
				string[] sstrs = strs.Split(',');
				if (sstrs != null && sstrs.Length > 0)
				{
					f = new float[sstrs.Length];
					for (int j = 0; j < sstrs.Length; j++)
					{
						float.TryParse(sstrs[j], out f[j]);
					}
					tabletopHeightObj = new fo_TabletopHeight(GetOption("i_TabletopHeight", 0), f);
					UpdateCompositeSpecData("tableTopHeight", f[tabletopHeightObj.idxOfHeight]);
				}
			}
		}

		// The spec value is "0" unless some bit of the saved mask is set, in which case the
		// modifier value is used. A modifier value of "-1" skips this entirely.
		if (lot.HasModifier("evKoncevoyVal"))
		{
			specialNotesObj = new fo_SpecialNotes(GetOption("i_SpecialNotesMask", 0));
			specialNotesObj.val = lot.Get2DModifierValue("evKoncevoyVal");
			if (specialNotesObj.val != "-1")
			{
				UpdateCompositeSpecData("koncevoy", "0");

				for (int i = 0; i < specialNotesObj.values.Length; i++)
				{
					if (specialNotesObj.values[i])
					{
						UpdateCompositeSpecData("koncevoy", specialNotesObj.val);
						break;
					}
				}
			}
		}

		if (lot.HasModifier("evLegsCount"))
		{
			string strs = lot.Get2DModifierValue("evLegsCount");
			if (!string.IsNullOrEmpty(strs))
			{
				UpdateCompositeSpecData("legsCount", strs);
			}
		}

		if (lot.HasModifier("evShiftPazOption"))
		{
			string strs = lot.Get2DModifierValue("evShiftPazOption");
			float[] f = null;
			if (!string.IsNullOrEmpty(strs))
			{
				string[] sstrs = strs.Split(',');
				if (sstrs != null && sstrs.Length > 0)
				{
					f = new float[sstrs.Length];
					for (int j = 0; j < sstrs.Length; j++)
					{
						float.TryParse(sstrs[j], out f[j]);
					}
					shiftPazObj = new fo_ShiftPaz(GetOption("i_ShiftPaz", 0), f);
					UpdateCompositeSpecData("shiftPaz", f[shiftPazObj.idxOfShift]);
				}
			}
		}

		if (lot.HasModifier("evBoxWidth"))
		{
			string strs = lot.Get2DModifierValue("evBoxWidth");
			float[] f = null;
			if (!string.IsNullOrEmpty(strs))
			{
				string[] sstrs = strs.Split(',');
				if (sstrs != null && sstrs.Length > 0)
				{
					f = new float[sstrs.Length];
					for (int j = 0; j < sstrs.Length; j++)
					{
						float.TryParse(sstrs[j], out f[j]);
					}
					boxWidth = new fo_BoxSize(GetOption("i_BoxWidth", 0), f, "SetRootWidth");
					UpdateCompositeSpecData("boxWidth", f[boxWidth.idxOfCurrVal]);
				}
			}
		}

		if (lot.HasModifier("evBoxHeight"))
		{
			string strs = lot.Get2DModifierValue("evBoxHeight");
			float[] f = null;
			if (!string.IsNullOrEmpty(strs))
			{
				string[] sstrs = strs.Split(',');
				if (sstrs != null && sstrs.Length > 0)
				{
					f = new float[sstrs.Length];
					for (int j = 0; j < sstrs.Length; j++)
					{
						float.TryParse(sstrs[j], out f[j]);
					}
					boxHeight = new fo_BoxSize(GetOption("i_BoxHeight", 0), f, "SetRootHeight");
					UpdateCompositeSpecData("boxHeight", f[boxHeight.idxOfCurrVal]);
				}
			}
		}

		if (lot.HasModifier("evBoxDepth"))
		{
			string strs = lot.Get2DModifierValue("evBoxDepth");
			float[] f = null;
			if (!string.IsNullOrEmpty(strs))
			{
				string[] sstrs = strs.Split(',');
				if (sstrs != null && sstrs.Length > 0)
				{
					f = new float[sstrs.Length];
					for (int j = 0; j < sstrs.Length; j++)
					{
						float.TryParse(sstrs[j], out f[j]);
					}
					boxDepth = new fo_BoxSize(GetOption("i_BoxDepth", 0), f, "SetRootDepth");
					UpdateCompositeSpecData("boxDepth", f[boxDepth.idxOfCurrVal]);
				}
			}
		}
		Debug.Log(JSON.JsonEncodeH(compositeSpecData, true));
	}

	/// <summary>
	/// Writes unit descriptors and option values into hFurniture for external use, using the same
	/// unit traversal as PrepareToInstantiateCompositeObject but without building components. It
	/// only sees elements already fetched, and it relies on fbGroups having been created by that
	/// method. Hashtable.Add throws if hFurniture already holds one of these keys.
	/// </summary>
	public void GetCompositeData(Hashtable hFurniture)//для API
	{
		if (lot.unitsIds == null || hFurniture == null)
			return;
		List<Element> elems = FabricatorManager.GetElementsByIds(lot.unitsIds);
		if (elems.Count <= 0)
		{
			Debug.LogError("Composite object contains 0 units!");
			return;
		}
		elems.Sort(delegate (Element a, Element b) { return a.alias.CompareTo(b.alias); });
		ArrayList units = new ArrayList();
		for (int i = 1; i < elems.Count; i++)
		{
			Hashtable hVars = new Hashtable();
			if (elems[i].isGroup)
			{
				string t = elems[i].alias.Split('_')[1];

				var selEl = GetOption("s_GroupID_" + t, "0");
				if (selEl != "0")
				{
					if ((elems[i].elementsIds.Contains(selEl)))
					{
						var el = FabricatorManager.GetElementById(selEl);
						if (el != null)
						{
							hVars.Add("id", el.id);
							hVars.Add("alias", el.alias);
							hVars.Add("article", el.article);
							hVars.Add("additional", el.additional);
							hVars.Add("caption", el.name);
							hVars.Add("preview", WWWHelper.CheckURL(el.preview));
						}
					}
					else
						Debug.LogErrorFormat("Error get element {0}", selEl);

				}

				if (!fbGroups.ContainsKey(t))
				{
					fbGroups.Add(t, elems[i]);

					if (selEl == "0")
					{
						for (int j = 0; j < elems[i].elementsIds.Count; j++)
						{
							var el = FabricatorManager.GetElementById(elems[i].elementsIds[j]);
							if (el != null)
							{
								hVars.Add("id", el.id);
								hVars.Add("alias", el.alias);
								hVars.Add("article", el.article);
								hVars.Add("additional", el.additional);
								hVars.Add("caption", el.name);
								hVars.Add("preview", WWWHelper.CheckURL(el.preview));
								break;
							}
							else
								Debug.LogErrorFormat("Error get element {0}", elems[i].elementsIds[j]);
						}
					}
				}
			}
			else
			{
				string t = elems[i].alias.Split('_')[1];
				Debug.Log(string.Format("Add comp {0}", t));
				hVars.Add("id", elems[i].id);
				hVars.Add("alias", elems[i].alias);
				hVars.Add("article", elems[i].article);
				hVars.Add("additional", elems[i].additional);
				hVars.Add("caption", elems[i].name);
				hVars.Add("preview", WWWHelper.CheckURL(elems[i].preview));
			}
			if (hVars.Count > 0)
				units.Add(hVars);
		}
		// The "units" key is added only when at least one descriptor was produced.
		if (units.Count > 0)
			hFurniture.Add("units", units);

		if (lot.HasModifier("evLightSetupOption"))
		{
			var light = new fo_LightSetup(GetOption("s_LightSetup", string.Empty));
			hFurniture.Add("light", light.bDownLightEnable || light.bUpLightEnable);
		}

		if (lot.HasModifier("evSocleOption"))
		{
			string strs = lot.Get2DModifierValue("evSocleOption");
			float[] f = null;
			if (!string.IsNullOrEmpty(strs))
			{
				string[] sstrs = strs.Split(',');
				if (sstrs != null && sstrs.Length > 0)
				{
					f = new float[sstrs.Length];
					for (int j = 0; j < sstrs.Length; j++)
					{
						float.TryParse(sstrs[j], out f[j]);
					}
					var v = new fo_SocleHeight(GetOption("i_SocleHeight", 0), f);
					hFurniture.Add("socleHeight", f[v.idxOfHeight]);
				}
			}
		}

		if (lot.HasModifier("evTabletopOption"))
		{
			string strs = lot.Get2DModifierValue("evTabletopOption");
			float[] f = null;
			if (!string.IsNullOrEmpty(strs))
			{
				string[] sstrs = strs.Split(',');
				if (sstrs != null && sstrs.Length > 0)
				{
					f = new float[sstrs.Length];
					for (int j = 0; j < sstrs.Length; j++)
					{
						float.TryParse(sstrs[j], out f[j]);
					}
					var v = new fo_TabletopHeight(GetOption("i_TabletopHeight", 0), f);
					hFurniture.Add("tableTopHeight", f[v.idxOfHeight]);
				}
			}
		}

		if (lot.HasModifier("evKoncevoyVal"))
		{
			fo_SpecialNotes sn = new fo_SpecialNotes(GetOption("i_SpecialNotesMask", 0));
			sn.val = lot.Get2DModifierValue("evKoncevoyVal");
			if (sn.val != "-1")
			{
				hFurniture.Add("koncevoy", "0");

				for (int i = 0; i < sn.values.Length; i++)
				{
					if (sn.values[i])
					{
						if (hFurniture.ContainsKey("koncevoy"))
							hFurniture["koncevoy"] = sn.val;
						else
							hFurniture.Add("koncevoy", sn.val);
						break;
					}
				}
			}
		}

		if (lot.HasModifier("evLegsCount"))
		{
			string strs = lot.Get2DModifierValue("evLegsCount");
			if (!string.IsNullOrEmpty(strs))
			{
				hFurniture.Add("legsCount", strs);
			}
		}

		if (lot.HasModifier("evShiftPazOption"))
		{
			string strs = lot.Get2DModifierValue("evShiftPazOption");
			float[] f = null;
			if (!string.IsNullOrEmpty(strs))
			{
				string[] sstrs = strs.Split(',');
				if (sstrs != null && sstrs.Length > 0)
				{
					f = new float[sstrs.Length];
					for (int j = 0; j < sstrs.Length; j++)
					{
						float.TryParse(sstrs[j], out f[j]);
					}
					fo_ShiftPaz v = new fo_ShiftPaz(GetOption("i_ShiftPaz", 0), f);
					hFurniture.Add("shiftPaz", f[v.idxOfShift]);
				}
			}
		}

		if (lot.HasModifier("evBoxWidth"))
		{
			string strs = lot.Get2DModifierValue("evBoxWidth");
			float[] f = null;
			if (!string.IsNullOrEmpty(strs))
			{
				string[] sstrs = strs.Split(',');
				if (sstrs != null && sstrs.Length > 0)
				{
					f = new float[sstrs.Length];
					for (int j = 0; j < sstrs.Length; j++)
					{
						float.TryParse(sstrs[j], out f[j]);
					}
					fo_BoxSize v = new fo_BoxSize(GetOption("i_BoxWidth", 0), f, "SetRootWidth");
					hFurniture.Add("boxWidth", f[v.idxOfCurrVal]);
				}
			}
		}

		if (lot.HasModifier("evBoxHeight"))
		{
			string strs = lot.Get2DModifierValue("evBoxHeight");
			float[] f = null;
			if (!string.IsNullOrEmpty(strs))
			{
				string[] sstrs = strs.Split(',');
				if (sstrs != null && sstrs.Length > 0)
				{
					f = new float[sstrs.Length];
					for (int j = 0; j < sstrs.Length; j++)
					{
						float.TryParse(sstrs[j], out f[j]);
					}
					fo_BoxSize v = new fo_BoxSize(GetOption("i_BoxHeight", 0), f, "SetRootHeight");
					hFurniture.Add("boxHeight", f[v.idxOfCurrVal]);
				}
			}
		}

		if (lot.HasModifier("evBoxDepth"))
		{
			string strs = lot.Get2DModifierValue("evBoxDepth");
			float[] f = null;
			if (!string.IsNullOrEmpty(strs))
			{
				string[] sstrs = strs.Split(',');
				if (sstrs != null && sstrs.Length > 0)
				{
					f = new float[sstrs.Length];
					for (int j = 0; j < sstrs.Length; j++)
					{
						float.TryParse(sstrs[j], out f[j]);
					}
					fo_BoxSize v = new fo_BoxSize(GetOption("i_BoxDepth", 0), f, "SetRootDepth");
					hFurniture.Add("boxDepth", f[v.idxOfCurrVal]);
				}
			}
		}
	}
	
	Dictionary<GameObject, int> layers3D = new Dictionary<GameObject, int>();
	private float glueCoef = 0.1f;

	/// <summary>
	/// Groups articles by dummy slot as a list of one-key tables. Two units in slot "door" with
	/// articles A1 and A2 give [{door:[A1,A2]}]. Non-empty additional values are collected into a
	/// flat elements list.
	/// </summary>
	public void UpdateSpecComponents(List<FurnitureBuilder.FurnitureComponent> fbComponents)
	{
		ArrayList arts = new ArrayList();
		ArrayList elmns = new ArrayList();
		for (int i=0;i< fbComponents.Count;i++)
		{
			if (!string.IsNullOrEmpty(fbComponents[i].unit.article))
			{
				bool found = false;
				for (int j = 0; j < arts.Count; j++)
				{
					var h = arts[j] as Hashtable;
					if (h.ContainsKey(fbComponents[i].dummyName))
					{
						(h[fbComponents[i].dummyName] as ArrayList).Add(fbComponents[i].unit.article);
						found = true;
						break;
					}
				}
				if (!found)
				{
					Hashtable ht_art = new Hashtable();
					ArrayList al_arts = new ArrayList();
					al_arts.Add(fbComponents[i].unit.article);
					ht_art.Add(fbComponents[i].dummyName, al_arts);
					arts.Add(ht_art);
				}
			}
			if(!string.IsNullOrEmpty(fbComponents[i].unit.additional))
			{
				elmns.Add(fbComponents[i].unit.additional);
			}
		}
		UpdateCompositeSpecData("articles", arts);
		UpdateCompositeSpecData("elements", elmns);
	}
	
	/// <summary>
	/// Builds a composite model from the units prepared by PrepareToInstantiateCompositeObject.
	/// Zero units or a missing root leave the object marked loaded with no model. The root box is
	/// instantiated, linked back like a real model, and handed to a FurnitureBuilder with the
	/// components and option objects, and the build is awaited. The 2D scale then takes the chosen
	/// box sizes, the builder is resized, and delta2D_3D is measured after several frames.
	/// </summary>
	private IEnumerator LoadAndInstanceCompositeObject(Vector3 offset)
	{
		loadMatProgress = loadObjProgress = 0f;

		yield return StartCoroutine(CatalogObjectStatic.SearchElements(lot.unitsIds));
		List<Element> elems = FabricatorManager.GetElementsByIds(lot.unitsIds);
		if (elems.Count <= 0)
		{
			loadMatProgress = 1f;
			loaded = true;
			Debug.LogError("Composite object contains 0 units!");
			yield break;
		}
		elems.Sort(delegate(Element a, Element b) { return a.alias.CompareTo(b.alias); });
		// Sorting by alias makes the first element the root box.
		Element box = elems[0];
		yield return StartCoroutine(box.LoadObject());
		if (box.sourceGO == null)
		{
			loadMatProgress = 1f;
			loaded = true;
			Debug.LogError("Composite object lotID: " + lot.id + ", root element is NULL.");
			yield break;
		}
		Task<GameObject> t = box.sourceGO.Instantiate(transform.position, Quaternion.Euler(eulerOf3DObject),false);
		yield return t;
		instanceGO = t.Result;
		LoadManager.PrepareElementToPOP(instanceGO);
		if(myFloor != null)
			myFloor.Place3DObjectUnderThis(instanceGO);
		instanceGO.tag = "CompositeObject";
		instanceGO.layer = LayerMask.NameToLayer("3DMoveObjects");
		instanceGO.AddComponent<Reference22D>().object2D = gameObject;//чтобы сделать связку. На коллайдер вешается ShowHintClickMe forGO, instanceGO
		instanceGO.AddComponent<ShowHintClickMe>().forGO = instanceGO;
		UpdateMyRoom();
		FurnitureBuilder fb = instanceGO.AddComponent<FurnitureBuilder>();
		fb.groups = fbGroups;
		fb.components = fbComponents;
		fb.lightSetupObj = lightSetupObj;
		fb.socleHeightObj = socleHeightObj;
		fb.tabletopHeightObj = tabletopHeightObj;
		fb.specialNotesObj = specialNotesObj;
		fb.shiftPazObj = shiftPazObj;
		fb.boxWidth = boxWidth;
		fb.boxHeight = boxHeight;
		fb.boxDepth = boxDepth;
		fb.furnitureControl = this;
		yield return StartCoroutine(fb.StartBuild());//с внутренней корутиной обязательно 
		loadObjProgress = 1f;
		yield return null;
		yield return null;
		MaterialsManager.SetupRealShadersByMatName(instanceGO);
		
		#region  для композита

		// Bounds are measured before the resize so the shift can be derived from the change.
		Bounds oBounds = FUtilities.GetBoundsOfHierarchy(instanceGO);
		var s = lot.size;
		s = transform.localScale;
		if (fb.boxWidth != null)
			s.x = fb.boxWidth.CurrentValue;
		if (fb.boxHeight != null)
			s.y = fb.boxHeight.CurrentValue;
		if (fb.boxDepth != null)
			s.z = fb.boxDepth.CurrentValue;
		transform.localScale = s;
		fb.gameObject.SendMessage("SetRootNonZeroSize", s, SendMessageOptions.DontRequireReceiver);
		
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		// With a "dum_box" child the offset is the negative of its bounds centre; without one it
		// is the change of the hierarchy's centre caused by the resize. y is zeroed so height
		// stays governed by the 2D position.
		var dimBox = CUtility.GetObjectByName(instanceGO, "dum_box");
		if (dimBox == null)//если нет точек позиции
		{
			dimBox = instanceGO; //корень
			Bounds iBounds = FUtilities.GetBoundsOfHierarchy(dimBox);
			delta2D_3D = (oBounds.center - iBounds.center);
		}
		else
		{
			Bounds iBounds = FUtilities.GetBoundsOfHierarchy(dimBox);
			delta2D_3D = -iBounds.center;
		}
		if (mirrored)
			delta2D_3D.x *= -1f;
		delta2D_3D.y = 0;

		instanceGO.transform.localPosition = transform.localPosition;
		instanceGO.transform.Translate(delta2D_3D, Space.Self);
		
		#endregion
		yield return StartCoroutine(UpdateAnimation());
		UpdateMirror3D();
		UpdateCompositeFurnitureMats(fb);
		
		Extensions.AddComponentIfNotExists<POPObjectPart>(instanceGO).myPObject = this;
		if (!canBeEdited && UGlobalParameters.DisableEditInFlatFurniture)
		{
			foreach (Transform tc in instanceGO.transform)
			{
				tc.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast 3D");
			}
			instanceGO.layer = LayerMask.NameToLayer("Ignore Raycast 3D");
			var _shows = instanceGO.GetComponentsInChildren<ShowHintClickMe>();
			for (int i = 0; i < _shows.Length; i++)
			{
				Destroy(_shows[i]);
			}
		}
		yield return StartCoroutine(SetupMatsTo(instanceGO));
		instanceGO.SendMessage("UPDMATS", SendMessageOptions.DontRequireReceiver);//для отображения бэкплейнов композита.
		loadMatProgress = 1f;
		loaded = true;

		BuildSnapPoints();
	}

	/// <summary>
	/// Moves the model so its bounds centre, taken through TransformPoint, sits relative to the 2D
	/// position.
	/// </summary>
	private void Centering3Dby2D()
	{
		if(instanceGO == null)
			return;
		Bounds _bounds = FUtilities.GetBoundsOfHierarchy(instanceGO);
		Vector3 _center = instanceGO.transform.TransformPoint(_bounds.center);
		instanceGO.transform.localPosition = _center - transform.localPosition;
	}
	/// <summary>
	/// Moves the 2D x and z to the model's bounds centre and takes y from the model's local
	/// position.
	/// </summary>
	private void Centering2Dby3D()
	{
		if (instanceGO == null)
			return;
		Bounds _bounds = FUtilities.GetBoundsOfHierarchy(instanceGO);
		Vector3 _center = instanceGO.transform.TransformPoint(_bounds.center);
		transform.localPosition = new Vector3(_center.x, instanceGO.transform.localPosition.y, _center.z);
	}

	private List<FurnitureBuilder.FurnitureComponent> fbComponents;
	private Dictionary<string, Element> fbGroups;
	fo_LightSetup lightSetupObj;
	fo_SocleHeight socleHeightObj;
	public fo_SpecialNotes specialNotesObj;
	fo_ShiftPaz shiftPazObj;
	fo_TabletopHeight tabletopHeightObj;
	fo_BoxSize boxWidth, boxHeight, boxDepth;

	/// <summary>
	/// Creates the table on first use and overwrites an existing key instead of failing on it.
	/// </summary>
	public void UpdateCompositeSpecData(object key, object value)
	{
		if(compositeSpecData == null)
			compositeSpecData = new Hashtable();
		if (compositeSpecData.ContainsKey(key))
			compositeSpecData[key] = value;
		else
			compositeSpecData.Add(key, value);
	}

	private void BuildSnapPoints()
	{
		GUtilities.BuildSnapPoints(instanceGO);
	}
	
	/// <summary>
	/// The model's MaterialSetter takes the builder's configurations, and each one whose id matches
	/// a lot set gets that set's translated caption.
	/// </summary>
	private void UpdateCompositeFurnitureMats(FurnitureBuilder fb)
	{
		var mts = instanceGO.GetComponent<MaterialSetter>();
		if (mts == null)
			mts = instanceGO.AddComponent<MaterialSetter>();
		mts.confs = fb.confs;
		if (lot.sets == null || mts.confs == null)
			return;
		foreach (SetItem set1 in lot.sets)
		{
			foreach (MeshMatConfig cnf in mts.confs)
			{
				if (cnf.id == set1.id)
				{
					cnf.caption = LanguageManager.GetTranslateWord(set1.caption);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Composite animations are marked as starting closed, so the "do" animation is played only
	/// when doState is set.
	/// </summary>
	private IEnumerator UpdateAnimation()
	{
		Animation anims = instanceGO.GetComponentInChildren<Animation>();
		if (anims != null)
		{
			AnimationPlayer ap = instanceGO.GetComponent<AnimationPlayer>();
			if (ap == null)
			{
				ap = instanceGO.AddComponent<AnimationPlayer>();
			}
			ap.defaultIsClose = true;
			ap.curentAnimation = anims;
			yield return null;
			if (ap.defaultIsClose && doState)
			{
				instanceGO.SendMessage("PlayForwForce", "do", SendMessageOptions.DontRequireReceiver);
			}
			if (!ap.defaultIsClose && !doState)
			{
				instanceGO.SendMessage("PlayForwForce", "do", SendMessageOptions.DontRequireReceiver);
			}
		}
		yield return null;
	}
	
	/// <summary>
	/// Called after a composite rebuild to reapply animation state and material captions.
	/// </summary>
	public void CompositeObjectRebuilded()
	{
		StartCoroutine(UpdateAnimation());
		UpdateCompositeFurnitureMats(instanceGO.GetComponent<FurnitureBuilder>());
	}

	/// <summary>
	/// Only counters with a Furniture2Dview are redrawn. Their world height is then reset to
	/// Counter2DGlobalPosition.y, and x and z are kept.
	/// </summary>
	public void Update2DView()
	{
		Furniture2Dview fv;
		if (counter.TryGetComponent<Furniture2Dview>(out fv))
		{
			fv.UpdateView(mirrored);
			UpdateCounter2DYPosition();
		}
	}
	
	private void UpdateCounter2DYPosition()
	{
		var pos = counter.transform.position;
		pos.y = Counter2DGlobalPosition.y;
		counter.transform.position = pos;
	}
	
	public void Update2DView(bool mirrored, float angle = 0f)
	{
		Furniture2Dview fv;
		if (counter.TryGetComponent<Furniture2Dview>(out fv))
		{
			fv.UpdateView(mirrored, angle);
			UpdateCounter2DYPosition();
		}
	}

	public void Create2DViewCounter()
	{
		CommonHelper.RunCoroutine(LazyLoadAndSetupTexture());
	}

	private void Update2DViewCoroutine()
	{
		CommonHelper.RunCoroutine(LazyLoadAndSetupTexture());
	}

	/// <summary>
	/// Builds the counter view through ViewManager using shiftCounter and the mirror flag, then
	/// aligns its height.
	/// </summary>
	private IEnumerator LazyLoadAndSetupTexture()
	{
		if (update2DViewInProcess)
		{
			DevDebug.Log("ViewManager.CreateCounterView " + name + "-> break. Update in process.");
			yield break;
		}
		update2DViewInProcess = true;
		DevDebug.Log(string.Format("ViewManager.CreateCounterView {0}-> mirrored: {1}", name, mirrored));
		yield return ViewManager.CreateCounterView(this, shiftCounter, mirrored);
		UpdateCounter2DYPosition();
		update2DViewInProcess = false;
	}
	
	private void ApplyShiftCenter()
	{
		ExtShiftCenter _sc = GetComponent<ExtShiftCenter>();
		if (_sc != null)
			shiftDoomyPos = _sc.shiftCenter;
	}

	/// <summary>
	/// Scales the light coefficient so the total light equals val: with a current sum of 500 and
	/// val 1000 the coefficient is 2.
	/// </summary>
	public void SetupLightCoefBySum(float val)
	{
		float sum = CoutSumLight();
		SetOptionLightCoef(val / sum, "", true);
	}

	/// <summary>
	/// Removes a Rigidbody from the model and puts it back at the 2D transform's world position and
	/// yaw, plus the delta2D_3D shift.
	/// </summary>
	public void RestoreFromSick()
	{
		Rigidbody body = instanceGO.GetComponent<Rigidbody>();
		if (body != null)
			Destroy(body);
		instanceGO.transform.position = transform.position;
		instanceGO.transform.rotation = transform.rotation;
		instanceGO.transform.Translate(delta2D_3D, Space.Self);
		instanceGO.SendMessage("Reinstall", SendMessageOptions.DontRequireReceiver);
	}

	public void AddSubFurniture(AddSubFurnitureInfo info)
	{
		AddSubFurniture(info.id, info.lot);
	}

	/// <summary>
	/// Requires a loaded model. Only an ExtSubFurnitureOption with a matching id accepts the lot. A
	/// SubFurniture already holding that option is destroyed and replaced, and the new one is
	/// instantiated at the option's points.
	/// </summary>
	public void AddSubFurniture(string optionId, Lot lot)
	{
		ExtSubFurnitureOption[] options = instanceGO.GetComponents<ExtSubFurnitureOption>();
		for (int i = 0; i < options.Length; i++)
		{
			if (options[i].id == optionId)
			{
				SubFurniture sub = gameObject.AddComponent<SubFurniture>();
				sub.lot = lot;
				sub.parentFurnitureControl = this;
				sub.optionId = optionId;
				if (subFurnitures == null)
				{
					subFurnitures = new List<SubFurniture>();
				}
				else
				{
					for (int j = 0; j < subFurnitures.Count; j++)
					{
						if (subFurnitures[j].optionId == optionId)
						{
							subFurnitures[j].DestroyGO();
							subFurnitures.RemoveAt(j);
							break;
						}
					}
				}
				subFurnitures.Add(sub);
				StartCoroutine(sub.InstantiateGO(options[i].pointsSubFurnitures));
				return;
			}
		}
	}

	/// <summary>
	/// doState becomes true when the name contains "un_".
	/// </summary>
	private void UpdateAnimationState(string _name)
	{
		doState = _name.IndexOf("un_") >= 0;
	}

	public Renderer GetRenderer()
	{
		return counter.GetComponent<Renderer>();
	}

	/// <summary>
	/// Reuses the myRooms list and refills it. Then height above the room and the near walls are
	/// recomputed.
	/// </summary>
	public override void UpdateMyRoom()
	{
		base.UpdateMyRoom();
		if (myRooms == null)
			myRooms = new List<Room>();
		else
			myRooms.Clear();
		GetMyRooms(ref myRooms);
		if (transform == null)
			return;
		UpdateOF();
		UpdateNearWalls();
	}
	
	void GetMyRooms(ref List<Room> rooms)
	{
		float k = this.DummyShiftToDown ? -1f : 1f;
		Vector3 size = this.Size * 0.5f;
		// Starts a full Size.y above the pivot, or below it when DummyShiftToDown is set, and
		// casts a 10-unit ray field downward over the footprint. Each ray adds the first room
		// found on this floor.
		Vector3 pos = this.transform.position + k * this.Size.y * transform.up;
		var rays = Controls3DManager.GetPlaneRays(pos, -Vector3.up, size.x * transform.right, size.z * transform.forward, dist: 10f);

		foreach (var item in rays)
		{
			var _room = GetNearFloorPart(item.Key, item.Value);
			rooms.AddIfNotNull(_room);
		}		
	}

	void OnMatSetup()
	{
		
	}


	/// <summary>
	/// Materials with a _ReflectColor, except those whose name contains "glass", get an opaque
	/// reflect colour.
	/// </summary>
	private void SetupNonTransparentReflect(GameObject go)
	{
		var mrs = go.GetComponentsInChildren<MeshRenderer>();
		for (int i=0;i< mrs.Length;i++)
		{
			var cont = MaterialBrokerStatic.SharedMaterialContainer(mrs[i]);
			if (!cont.name.Contains("glass") && cont.HasProperty("_ReflectColor"))
			{
				var col = cont.GetColor("_ReflectColor");
				col.a = 1f;
				cont.SetColor("_ReflectColor", col);
				MaterialsManagerStatic.ApplyMaterialFromContainer(mrs[i]);
			}
		}
	}

	public void ActivateColliders(bool activ)
	{
		if (instanceGO == null)
			return;
		Collider[] coliders = instanceGO.GetComponentsInChildren<Collider>();
		foreach (Collider col in coliders)
		{
			col.enabled = activ;
		}
	}
	
	public void Show2DIcon()
	{
		ShowCounter(Plan2DFilter.showFurniture);
	}

	public override void Hover()
	{
		base.Hover();
		if (!isSelected)
		{
			ChooseColor();
		}
		// Records the hovered object for code that reads currentHovered.
		currentHovered = this;
	}

	public override void UnHover()
	{
		base.UnHover();
		if (currentHovered == this)
			currentHovered = null;
		if (!isSelected)
		{
			ChooseColor();
		}
	}

	public override void Select()
	{
		base.Select();
	}

	SizeDrawerCommon sdc;
	/// <summary>
	/// Replaces the previous size drawer and asks option controls to draw when the object can be
	/// transformed.
	/// </summary>
	public void DrawSizeFrame()
	{
		if (sdc != null)
			Destroy(sdc.gameObject);
		sdc = SizeDrawerManager.CreateSizeDrawer(this);
		if (isTransformable)
			SendMessage("DrawOptionControl", SendMessageOptions.DontRequireReceiver);
	}

	public override void Unselect()
	{
		base.Unselect();
	}
	
	/// <summary>
	/// Ignored outside select-and-move mode and on view-only plans. Grouped furniture selects its
	/// group instead.
	/// </summary>
	public override void SelectMS()
	{
		if (MouseModeManager.currentMode != MouseMode.SelectAndMove)
			return;
		if (myFloor.myFlat.ViewOnly)
			return;
		if (inGroup)
		{
			myGroup.SelectMS();
			return;
		}
		base.SelectMS();
	}
	
	public override void UnselectMS()
	{
		if (inGroup)
		{
			myGroup.UnselectMS();
			return;
		}
		base.UnselectMS();
	}

	/// <summary>
	/// Priority is multi-select, then selected or hovered, then the uncut colour (except while a
	/// plan screenshot is being made), then the default.
	/// </summary>
	public override void ChooseColor()
	{
		if (msSelected)
		{
			ChooseColor(UGlobalParameters.handler.multiSelectColor);
			return;
		}
		if (isSelected || hovered)
		{
			ChooseColor(UGlobalParameters.handler.furnitureColor);
		}
		else if (DontCutByGroup && !ScreenShotManager.createPlanInProgress)
		{
			ChooseColor(UGlobalParameters.handler.uncutedColor);

		}
		else
		{
			ChooseColor(UGlobalParameters.handler.furnitureColor);
		}
	}

	public override void ChooseColor(Color col)
	{
		base.ChooseColor(col);
		if (mt != null)
			mt.SetColor("_Color", col);
	}

	public void UpdateOF()
	{
		UpdateOF(thisTransform.localPosition.y);
	}
	
	/// <summary>
	/// With a room raised by shiftUp 0.1 and a local y of 0.85, overFloor becomes 0.75.
	/// </summary>
	public void UpdateOF(float _of)
	{
		overFloor = myRoom == null ?	 _of : _of - myRoom.shiftUp;
	}

	/// <summary>
	/// Inverse of UpdateOF: a height of 0.75 in a room raised 0.1 sets world y to 0.85, clamped to
	/// ±1000. In 3D the model follows at once.
	/// </summary>
	public void SetupOverFloor(float _of)
	{
		overFloor = _of;
		base.transform.position = new Vector3(base.transform.position.x, Mathf.Clamp(myRoom == null ? _of : myRoom.shiftUp + _of, -1000, 1000), base.transform.position.z);
		if(URGui.in3D)
			Update3D(Vector3.zero);
		gameObject.SendMessage("UpdateConnectedObjects", SendMessageOptions.DontRequireReceiver);
	}
	
	
	public void ShowCounter(bool show)
	{
		if (counter != null)
		{
			counter.GetComponent<Renderer>().enabled = show;
		}
	}

	/// <summary>
	/// Grouped or non-transformable furniture cannot be deleted this way. Otherwise the unselect,
	/// when needed, and the removal are recorded for undo before destroying.
	/// </summary>
	public void DestroyThisMan()
	{
		if (!isTransformable)
			return;
		if (inGroup)
			return;
		ReturnToObjectsPoolWithUR();
	}

	public void ReturnToObjectsPoolWithUR()
	{
		if (MultiselectManager.Selected == this)
		{
			UndoRedo.InsertIntoUndoRedo(new URUnSelectObject(this));
		}
		UndoRedo.InsertIntoUndoRedo(new URRemovePOPObj(this));
		DestroyThis();
	}

	/// <summary>
	/// Repeat calls are ignored. Hover and selection are cleared, the object is removed from its
	/// floor, and the counter is pooled unless DoNotPoolCounter is set, before the base teardown
	/// and GameObject destruction.
	/// </summary>
	public override void DestroyThis()
	{
		if (Destroyed || this == null || gameObject == null)
			return;
		if (hovered)
			HoverManager.UnHover(this);
		gameObject.SendMessage("UpdateConnectedObjects", SendMessageOptions.DontRequireReceiver);
		if (MultiselectManager.Selected == this)
			MultiselectManager.Unselect();
		if(myFloor!=null)
			myFloor.RemoveFurniture(this);
		if (!DoNotPoolCounter && counter != null)
		{
			ObjectsPool.ReturnObject(counter.GetComponent<Furniture2Dview>());
		}
		base.DestroyThis();
		Destroy(gameObject);
	}
	
	private void DestroyThisManWithOutRecalc()
	{
		DestroyThisMan();
	}
	
	private void ShowEditDialog()
	{
		MultiselectManager.SetSelectWithUR(this);

	}
	
	private void ShowSettingsBaloon()
	{
		MultiselectManager.SetSelectWithUR(this);

	}
	
	/// <summary>
	/// When this object is part of the selection, every selected furniture gets the same editable
	/// flag and option.
	/// </summary>
	public void OnCanBeEditedChange(bool _b)
	{
		canBeEdited = _b;
		SetOption("b_isEditable", canBeEdited);
		if (MultiselectManager.SelectedContains(gameObject))
		{
			foreach (POPObject pop in MultiselectManager.GetSelected)
			{
				FurnitureControl fur = pop as FurnitureControl;
				if (fur != null)
				{
					fur.SetOption("b_isEditable", canBeEdited);
					fur.canBeEdited = canBeEdited;
				}
			}
		}
	}
	
	private void SetIncludeToPlan(bool _incl)
	{
		includeToPlan = _incl;
	}
	
	public void SetDontCutValue(bool _dontCut)
	{
		DontCut = _dontCut;
	}
	
	private IEnumerator SelectAfterFrame()
	{
		yield return null;
		MultiselectManager.SetSelectWithUR(this);
	}



	private void CloneThisMan()
	{
		StartCoroutine(CloneThis());
	}

	private void CloneThisManWShift(Vector3 _shift)
	{
		StartCoroutine(CloneThis(_shift, false));
	}

	/// <summary>
	/// Resets rotation, restores the scale that matches the lot size, zeroes the 3D rotation,
	/// resets options and redraws both views.
	/// </summary>
	protected override async Task ResetTransformationToDefault()
	{
		transform.rotation = Quaternion.identity;
		transform.localScale = ResizeOption.GetScaleFromSize(lot.size, ResizeOption.GetRealSize(transform), transform.localScale);
		eulerOf3DObject = Vector3.zero;
		SendMessage("ResetOption", SendMessageOptions.DontRequireReceiver);
		Update2DView();
		Update3D();
	}

	private IEnumerator CloneThis()
	{
		yield return StartCoroutine(CloneThis(Vector3.zero, true));
	}

	/// <summary>
	/// Clones at the mouse plane position plus shift, drags the clone using shift as the offset,
	/// records its addition, selects it in 2D and applies its materials in 3D.
	/// </summary>
	private System.Collections.IEnumerator CloneThis(Vector3 shift,bool _selectAfterDrag)
	{
		Debug.Log("Clone this with shift: " + shift);
		FurnitureControl fc = null;
		yield return OnlyCloneThis(shift + FUtilities.MouseRayToPlanePos, eulerOf3DObject, (_fc) => fc = _fc as FurnitureControl);
		if (fc != null)
		{
			yield return null;
			yield return StartCoroutine(fc.DragFurniture(shift, false, false));
			UndoRedo.InsertIntoUndoRedo(new URAddPOPObj(fc, true));
			yield return null;
			if (_selectAfterDrag && !URGui.in3D)
			{
				MultiselectManager.SetSelectWithUR(fc);
			}
			if (URGui.in3D)
				yield return StartCoroutine(fc.SetupMatsTo(fc.instanceGO));
		}
		else
		{
			Debug.LogError("Can't create clone of furniture!");
		}
	}

	/// <summary>
	/// Creates new furniture for the same lot on the flat's current floor and loads this object's
	/// serialized state into it with id 0, so the clone keeps the id it was created with. Waits for
	/// UpdateFromFS to finish. The callback runs even when creation failed and fc is null.
	/// </summary>
	public override IEnumerator OnlyCloneThis(Vector3 pos, Vector3 eul, System.Action<POPObject> callback, System.Action<List<ICommand>> urAction = null)
	{
		FurnitureControl fc = myFloor.myFlat.currentFloor.AddFurniture(lot, false, true, false);
		if (fc != null)
		{
			bool end = false;
			var fsf = SerializeToFS();
			fsf.id = 0;
			fsf.position = pos;
			fsf.rotationEuler = eul;
			fc.UpdateFromFS(fsf, () => { end = true; });
			while (!end) { yield return null; }
		}
		callback?.Invoke(fc);
		urAction?.Invoke(new List<ICommand>{new URAddPOPObj(fc, true)});
	}

	/// <summary>
	/// Passes the offset from the mouse to the object so the object keeps its grip point instead of
	/// jumping.
	/// </summary>
	public override void StartDragMan()
	{
		StartCoroutine(DragFurniture(transform.localPosition - FUtilities.MouseRayToPlanePos, null));
	}

	public override void StartDrag()
	{
		TryDragSelected();
	}

	
	public void TryDragSelected()
	{
		
		Vector3 d = FUtilities.MouseRayToPlanePos;
		StartCoroutine(DragActivator(transform.localPosition - d));
	}
	
	public override void PostDrag()
	{
		base.PostDrag();
	}

	/// <summary>
	/// xSign keeps the sign of the x scale and size stores the real size. roomId is 0 when there is
	/// no room. Sub-furniture is saved as lot id plus option id.
	/// </summary>
	public FSFurniture SerializeToFS()
	{
		FSFurniture s = new FSFurniture();
		s.lotId = lot.id;
		s.id = id;
		s.overFloor = overFloor;
		if (thisTransform != null)
		{
			s.position = thisTransform.localPosition;
			s.xSign = Mathf.Sign(thisTransform.localScale.x);
			s.size = ResizeOption.GetRealSize(thisTransform);
		}
		s.includeToPlan = includeToPlan;
		s.rotationEuler = eulerOf3DObject;
		s.colors = GetColors();
		s.doState = doState;
		s.options = GetOptions();
		s.mirrored = mirrored;
		if (myRoom != null)
			s.roomId = myRoom.id;
		else
			s.roomId = 0;
		if (subFurnitures != null && subFurnitures.Count > 0)
		{
			s.subFurnitures = new List<FSSubFurniture>();
			for (int i = 0; i < subFurnitures.Count; i++)
			{
				FSSubFurniture s1 = new FSSubFurniture();
				s1.lot = new FSLot(subFurnitures[i].lot.id);
				s1.optionId = subFurnitures[i].optionId;
				s.subFurnitures.Add(s1);
			}
		}
		return s;
	}

	public override string Serialize()
	{
		return JSON.JsonEncodeH(SerializeToFS().GetHFurniture(), true);
	}
	
	/// <summary>
	/// An object that already has an id keeps it: the incoming id is zeroed, and UpdateFromFS
	/// ignores an id of 0.
	/// </summary>
	public override void Deserialize(string data, Action onDone, List<string> ids = null)
	{
		if (ids == null)
			ids = new List<string>();
		var fsf = new FSFurniture(JSON.JsonDecodeH(data), ref ids, ref ids);
		if (id != 0)
			fsf.id = 0;
		UpdateFromFS(fsf, onDone);
	}
	
	/// <summary>
	/// Restores saved state in order: flags and id, position and 3D rotation, a yaw-only 2D
	/// rotation, options, then scale. Colours apply immediately and call onDone; without colours,
	/// SetupSets runs and then onDone. It finishes by refreshing lights, the 2D view, the room,
	/// materials and the group.
	/// </summary>
	public void UpdateFromFS(FSFurniture fsf, Action onDone = null)
	{
		doState = fsf.doState;
		mirrored = fsf.mirrored;
		includeToPlan = fsf.includeToPlan;
		if (fsf.id != 0)
			id = fsf.id;
		// Name format is "2DFurn_", then id, lot id and lot caption.
		name = string.Format("2DFurn_{2}_{0}_{1}", lot.id, lot.caption, id);
		GameObject go = gameObject;
		go.transform.localPosition = fsf.position;
		overFloor = fsf.overFloor;
		eulerOf3DObject = fsf.rotationEuler;
		go.transform.rotation = Quaternion.Euler(eulerOf3DObject);
		Vector3 eul = new Vector3(0, go.transform.eulerAngles.y, 0);
		go.transform.rotation = Quaternion.Euler(eul);
		go.transform.localScale = lot.size;
		SetupOptions(fsf.options);
		canBeEdited = GetOption("b_isEditable", true);
		// A saved size of zero means "use the lot size". The scale is clamped to between 0.001 and
		// 100 per axis, so a saved 150 becomes 100.
		Vector3 newScale = ResizeOption.GetScaleFromSize(fsf.size, lot.size, go.transform.localScale);
		if (fsf.size == Vector3.zero)
		{
			newScale = lot.size;
		}
		newScale = FUtilities.ClampVector(newScale, new Vector3(0.001f, 0.001f, 0.001f), new Vector3(100, 100, 100));
		go.transform.localScale = newScale; 
		// A negative saved sign flips the x scale after clamping.
		if (fsf.xSign < 0)
		{
			go.transform.localScale = new Vector3(-go.transform.localScale.x, go.transform.localScale.y, go.transform.localScale.z);
		}
		if (fsf.subFurnitures != null)
		{
			fsSubFurnitures = fsf.subFurnitures;
		}
		// Saved colours mark the sets as ready at once, which releases InstanceGO's wait on
		// setsSetuped.
		if (fsf.colors != null && fsf.colors.Count > 0)
		{
			setsSetuped = true;
			SetupColorsSimple(fsf.colors, true);
			onDone?.Invoke();
		} else {
			CommonHelper.RunCoroutine(SetupSets(this.lot), onDone);
		}

		if (LightSettingsData != null)
		{
			LightSettingsData.SetupStartLightColor();
		}
		if (URGui.in2D)
		{
			SendMessage("UpdateGroupSizesIE", SendMessageOptions.DontRequireReceiver);
			Update2DViewCoroutine();
		}

		UpdateMyRoom();

		if (URGui.in3D && instanceGO != null)
			CommonHelper.RunCoroutine(SetupMatsTo(instanceGO), () => CallOnObjectChange());
		else
			CallOnObjectChange();
		UpdateMyGroupIfExist();
	}
	
	public GameObject GetGameObject()
	{
		return gameObject;
	}
}
