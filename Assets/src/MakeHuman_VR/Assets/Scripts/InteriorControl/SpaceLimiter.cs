/*
 * Keeps one shared axis-aligned box that limits where objects may be placed, sized from LimitArea
 * and centred on the current flat's floor points. The instance stores itself in the static handler
 * on Awake and rebuilds the box when the current project changes. It also hooks the project's
 * pre-serialize event, so that in 2D mode furniture outside the box is reported through
 * FarPobjsDetected and moved back inside. Static helpers let other code test or clamp positions
 * against the box, and OutOfLimit reports nothing while the limit is disabled or paused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class SpaceLimiter : MonoBehaviour {
	/// <summary>
	/// Set in Awake; the static methods that go through it return without effect while it is null.
	/// </summary>
	public static SpaceLimiter handler;

	public enum LimiAreaBuildType
	{
		Default,
		ByFlatRatio
	}
	
	public static bool Paused { get; set; } = false;
	private static bool _enableLimit = false;
	public static float LimitArea = 350;
	public static LimiAreaBuildType LimitAreaType = LimiAreaBuildType.Default;
	private Project currentProject;
	/// <summary>
	/// Static, so every instance reads and writes the same box.
	/// </summary>
	private static Bounds bb;
	public Color drawColor;

	Flat currentFlat => currentProject?.Flat;


	void Awake() {
		handler = this;
	}

	private void OnEnable()
	{
		ProjectsManager.SubscribeOnCurrentProjectChange(OnCurrentProjectChange);
	}

	private void OnDisable()
	{
		ProjectsManager.UnSubscribeOnCurrentProjectChange(OnCurrentProjectChange);
	}

	private void OnCurrentProjectChange(Project project)
	{
		// The handler is detached from the previous project first, so saving that project no
		// longer clamps objects.
		if(currentProject!=null)currentProject.OnPreProjectSerialize -= ReturnToLimitPositionAllChildrenFromRoot2D;
		currentProject = project;
		if (currentFlat != null)
		{
			// The handler is attached only when the new project has a flat.
			currentProject.OnPreProjectSerialize += ReturnToLimitPositionAllChildrenFromRoot2D;
		}

		if (currentFlat != null) UpdateLimitArea(currentFlat, currentFlat.spaceLimitPosition);
	}

    public static bool EnableLimit
    {
        get
        {
	        // Paused overrides the stored flag without changing it.
	        if (Paused) return false;
	        return _enableLimit;
        }
        set { _enableLimit = value;  }
    }

    public static bool OutOfLimit(Vector3 pos, bool showHint = false)
	{
		if (!EnableLimit) return false;
		bool ool = !bb.Contains(pos);

		if (ool && showHint) UITHintManager.ShowHintFromTranslation("outside the grid");
		return ool;
	}

	public static void SetupWorkPlaneOverfloor(float of)
	{
		if (handler == null) {
			return;
		}		

		handler.transform.position = new Vector3(handler.transform.position.x, of, handler.transform.position.z);
	}	


	void Update() {
	}

	/// <summary>
	/// Input that does not parse leaves LimitArea and the box unchanged.
	/// </summary>
	public void SetupSpaceLimit (string limit) {
		float new_limit = 0; 
		if (float.TryParse(limit, out new_limit)) {
			LimitArea = new_limit;
			UpdateCurrent();
		} 
	}

	public Bounds LimitedBounds
    {
        get{return bb;}
    }

    public static Vector3 Center
    {
        get{return bb.center;}
    }


    public UnityAction<List<POPObject>> FarPobjsDetected { get; set; }

    public static void UpdateCurrent(bool resetToZero = false) {
        if (handler == null) {
            return;
        }
		// Passing the current centre skips the floor-point scan, so only the size is recomputed
		// around the existing centre.
		handler.UpdateLimitArea(handler.currentFlat, resetToZero? Vector3.zero : bb.center);
    }


	public void UpdateLimitArea(Flat flat, Vector3 pos)
	{
		// Only a position near zero triggers the rebuild from floor points; any other value of pos
		// is not read, and sizing starts from the existing box.
		if (pos.EqualsAp(Vector3.zero))
        {
			// Fallback unit box at the origin, kept when there are no floors or points.
			bb = new Bounds(Vector3.zero, Vector3.one);
			bool f_ex = false;
			if (flat != null && flat.floors != null)
			{
				for (int i = 0; i < flat.floors.Count; i++) {
					Floor f = flat.floors [i];
					if (f != null && f.points != null)
					{
						for (int n = 0; n < f.points.Count; n++) {
							if (!f_ex) {
								// The first point starts a zero-size box, and each later point
								// grows it.
								bb = new Bounds(f.points[n].thisTransform.localPosition, Vector3.zero);
								f_ex = true;
							} else {
								bb.Encapsulate(f.points[n].thisTransform.localPosition);
							}
						}
					}
				}
			}
		}

		// Default gives a square of this area, e.g. 350 gives sides of about 18.71.
		float grd_size = Mathf.Sqrt(LimitArea);
		float bb_min_size = grd_size;
		if(LimitAreaType== LimiAreaBuildType.ByFlatRatio)
		{
			// ByFlatRatio adds a margin d on every side so that (x+2d)(z+2d)=LimitArea, the roots
			// of 2d²+Pd+C=0. With x=z=10 and area 400: C=-150, P=20, d=5, giving 20 by 20. An area
			// smaller than the flat gives a negative d, which shrinks the box.
			float C = -(LimitArea - bb.size.x * bb.size.z) / 2;
			float P = (bb.size.x + bb.size.z);						
			float new_delta= (-P + Mathf.Sqrt(P * P - 8 * C)) / 4;
			new_delta = Mathf.Max(new_delta,(-(bb.size.x + bb.size.z) - Mathf.Sqrt((bb.size.x + bb.size.z)*(bb.size.x + bb.size.z) - 8 * C)) / 4);

			bb_min_size = bb.size.z + 2*new_delta;
			grd_size = bb.size.x + 2 * new_delta;
		}

		// A height of 1000 around y=-0.05 leaves the vertical axis practically unrestricted.
		bb = new Bounds(new Vector3(bb.center.x, -0.05f, bb.center.z), new Vector3(grd_size, 1000, bb_min_size));

		transform.position = new Vector3 (bb.center.x, transform.position.y, bb.center.z);

		if (GetComponent<GridTilingControl> () != null) {
			// Sends the width along x and the depth along z.
			SendMessage ("SetupSize", new Vector2 (grd_size, bb_min_size));
		}
	}

	/// <summary>
	/// Uses the same sizing as UpdateLimitArea, but takes the box directly instead of scanning
	/// floor points.
	/// </summary>
	public void UpdateLimitAreaByBounds (Bounds newBounds) {

		bb = newBounds;

		float grd_size = Mathf.Sqrt(LimitArea);
		float bb_min_size = grd_size;
		if(LimitAreaType== LimiAreaBuildType.ByFlatRatio)
		{
			float C = -(LimitArea - bb.size.x * bb.size.z) / 2;
			float P = (bb.size.x + bb.size.z);						
			float new_delta= (-P + Mathf.Sqrt(P * P - 8 * C)) / 4;
			new_delta = Mathf.Max(new_delta,(-(bb.size.x + bb.size.z) - Mathf.Sqrt((bb.size.x + bb.size.z)*(bb.size.x + bb.size.z) - 8 * C)) / 4);

			bb_min_size = bb.size.z + 2*new_delta;
			grd_size = bb.size.x + 2 * new_delta;
		}

		bb = new Bounds(new Vector3(bb.center.x, -0.05f, bb.center.z), new Vector3(grd_size, 1000, bb_min_size));

		transform.position = new Vector3 (bb.center.x, transform.position.y, bb.center.z);

		if (GetComponent<GridTilingControl> () != null) {
			SendMessage ("SetupSize", new Vector2 (grd_size, bb_min_size));
		}
	}

	void ReturnToLimitPositionAllChildrenFromRoot2D()
	{
		if (!URGui.in2D || currentFlat == null || currentFlat.Root2D == null) return;
		var all_pobjs = currentFlat.Root2D.GetComponentsInChildren<FurnitureControl>();
		var r_pobjs = FetchListFarPopObjects(all_pobjs, LimitedBounds);
		ReturnToLimitPosition(r_pobjs);

	}

	List<POPObject> FetchListFarPopObjects(POPObject[] srcPobjsList, Bounds limitBounds)
	{
		List<POPObject> farList = new List<POPObject>();
		foreach(POPObject p in srcPobjsList)
		{
			Vector3 pos = p.transform.position;
			// Each axis is compared strictly, so objects lying exactly on a face are not counted
			// as far.
			if(pos.x>limitBounds.max.x || pos.y > limitBounds.max.y || pos.z > limitBounds.max.z)
			{
				farList.Add(p);
				continue;
			}
			if (pos.x < limitBounds.min.x || pos.y < limitBounds.min.y || pos.z < limitBounds.min.z)
			{
				farList.Add(p);
				continue;
			}
		}

		if (farList.Count > 0) FarPobjsDetected?.Invoke(farList);

		return farList;
	}

	void ReturnToLimitPosition(List<POPObject> pobjs)
	{
		for (int i= 0;i< pobjs.Count;i++)
		{
			ReturnToLimitPosition(pobjs[i]);
		}
	}

	void ReturnToLimitPosition(POPObject pobj)
	{
		// The object moves only if at least one axis of its local position had to be clamped.
		if(RestrictPosition(pobj.LocalPosition, out var correctPos, LimitedBounds)) pobj.MoveToPosition(correctPos);
	}

	public static bool RestrictPosition(Vector3 pos, out Vector3 correctPosition, Bounds bb)
	{
		// Each axis is clamped on its own to the nearer face. With x in 0..10 and z in 0..5,
		// (12,0,-3) becomes (10,0,0) and the method returns true.
		correctPosition = pos;
		var ret = false;
		if (pos.x > bb.max.x)
		{
			correctPosition = new Vector3(bb.max.x, correctPosition.y, correctPosition.z);
			ret = true;
		}
		if (pos.y > bb.max.y)
		{
			correctPosition = new Vector3(correctPosition.x, bb.max.y, correctPosition.z);
			ret = true;
		}
		if (pos.z > bb.max.z)
		{
			correctPosition = new Vector3(correctPosition.x, correctPosition.y, bb.max.z);
			ret = true;
		}
		if (pos.x < bb.min.x)
		{
			correctPosition = new Vector3(bb.min.x, correctPosition.y, correctPosition.z);
			ret = true;
		}
		if (pos.y < bb.min.y)
		{
			correctPosition = new Vector3(correctPosition.x, bb.min.y, correctPosition.z);
			ret = true;
		}
		if (pos.z < bb.min.z)
		{
			correctPosition = new Vector3(correctPosition.x, correctPosition.y, bb.min.z);
			ret = true;
		}

		return ret;
	}


	void OnDrawGizmos () {
		
		Gizmos.color = Color.cyan;
		FUtilities.DrawBounds (bb);//гиоритинг зоны в сцене 
	}
}
