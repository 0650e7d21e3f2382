/*
 * Resizes a mesh by pushing each vertex away from the mesh origin by the size change, weighted per
 * axis by its vertex colour (red for x, green for y, blue for z), and can rewrite UVs to match.
 * Flags come from an ExtFurnitureScalerContainer component or from "_fsc_" tags in the object
 * name, the format BuildNameByParams writes. A resize enters SetRootSize, which sends the old and
 * new root size in an SS to SetScale on every FurnitureScaler below it. Each one works out its own
 * target, applies linkDummy rules in SetScaleV and reshapes in SetSize. Dummies and
 * colr/colg/colb-tagged objects are then moved by the size change. Start must run first, because
 * it captures the initial size, the UVs and the Y offset.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;

[RequireComponent(typeof(MeshFilter))]
public class FurnitureScaler : MonoBehaviour {

	/// <summary>
	/// When set, SetSize rewrites UVs along with vertices.
	/// </summary>
	public bool scaleUV = false;

	/// <summary>
	/// With scaleUV, the mesh UVs are replaced by world XZ coordinates projected from the scaled
	/// UVs.
	/// </summary>
	public bool addWorldSpaceUVMap = false;

	/// <summary>
	/// These choose which size change drives V; setV_Z is checked before setV_X.
	/// </summary>
	public bool setV_Z = false;
	public bool setV_X = false;

	/// <summary>
	/// When set, SetSize hides this object and builds a copy through UFWallsSolid instead of
	/// editing vertices.
	/// </summary>
	public bool isDuplicatable = false;

	/// <summary>
	/// Makes currentSize use hierarchy bounds; Start also sets it for meshes without vertex
	/// colours.
	/// </summary>
	public bool isUnscalable = false;

	/// <summary>
	/// When set, dummies are shifted in this transform's space rather than their parent's.
	/// </summary>
	public bool shiftDummiesByThis = false;

	/// <summary>
	/// Added to the red weight when offsetting U.
	/// </summary>
	public float kofUCoordShift = 0f;

	/// <summary>
	/// Underscore-separated rules read by SetScaleV; typ is its second token.
	/// </summary>
	public string linkDummy = string.Empty;
	public string typ = string.Empty;

	private Vector3 initSize;
	private Vector3 saveSize;
	/// <summary>
	/// Latest new root size received through SetScale; used for percentage rules and the
	/// duplicate's length.
	/// </summary>
	private Vector3 nRootSize = Vector3.one;

	/// <summary>
	/// World Y captured in Start; it is added to V once and cleared after the first UV-scaling
	/// SetSize.
	/// </summary>
	private float globalDY;

	/// <summary>
	/// Working copy of the UVs, updated cumulatively by each SetSize.
	/// </summary>
	private Vector2[] uvs;

	private GameObject sourceGO;

	private bool inited = false;

	/// <summary>
	/// Container values are applied first, but a name holding "_fsc_" then resets every flag to
	/// whether its tag is present.
	/// </summary>
	void Awake() {
		if(gameObject.GetComponent<ExtFurnitureScalerContainer>() != null)
		{
			ExtFurnitureScalerContainer ec = gameObject.GetComponent<ExtFurnitureScalerContainer>();
			scaleUV = ec.scaleUV;
			addWorldSpaceUVMap = ec.addWorldSpaceUVMap;
			isDuplicatable = ec.isDuplicatable;
			Destroy(ec);
		}
		if(gameObject.name.Contains("_fsc_"))
		{
			scaleUV = gameObject.name.Contains("_suv_");
			addWorldSpaceUVMap = gameObject.name.Contains("_wsm_");
			setV_Z = gameObject.name.Contains("_svz_");
			setV_X = gameObject.name.Contains("_svx_");
			isDuplicatable = gameObject.name.Contains("_dup_");
			isUnscalable = gameObject.name.Contains("_sca_");
			if(gameObject.name.Contains("_ucs_"))
			{
				// Adding 5 skips "_ucs_". Everything after it must parse as a float, so the tag
				// has to end the name, e.g. "Shelf_fsc_ucs_0.5" gives 0.5.
				int beginIdx = gameObject.name.IndexOf("_ucs_") + 5;
				float kof = 0f;
				if(beginIdx < gameObject.name.Length && Single.TryParse(gameObject.name.Substring(beginIdx), out kof))
				{
					kofUCoordShift = kof;
				}
			}
		}
	}

	/// <summary>
	/// Builds the tag string Awake reads back; shiftDummiesByThis is not encoded and the shift only
	/// when positive. Example: scaleUV, duplicatable, 0.25 gives "_fsc_suv_dup_ucs_0.25".
	/// </summary>
	public static string BuildNameByParams(bool _scaleUV, bool _addWorldSpaceUVMap, bool _setV_Z, bool _setV_X, bool _isDuplicatable, bool _isUnscalable, bool _shiftDummiesByThis, float _kofUCoordShift)
	{
		string res = "_fsc_";
		if(_scaleUV)
		{
			res += "suv_";
		}
		if(_addWorldSpaceUVMap)
		{
			res += "wsm_";
		}
		if(_setV_Z)
		{
			res += "svz_";
		}
		if(_setV_X)
		{
			res += "svx_";
		}
		if(_isDuplicatable)
		{
			res += "dup_";
		}
		if (_isUnscalable)
		{
			res += "sca_";
		}
		if(_kofUCoordShift > 0f)
		{
			res += "ucs_" + _kofUCoordShift;
		}
		return res;
	}

	GameObject _rootGO;

	void UpdateRoot(GameObject go) {
		_rootGO = go;
	}

	/// <summary>
	/// Walks up the parents to the nearest FurnitureBuilder and returns null if none is found.
	/// </summary>
	GameObject GetRootFB(GameObject go) {
		var fb = go.GetComponent<FurnitureBuilder>();
		if (fb != null) {
			return fb.gameObject;
		}
		if (go.transform.parent == null) {
			return null;
		}
		return GetRootFB(go.transform.parent.gameObject);
	}

	void Start () {
		saveSize = initSize = currentSize;
		globalDY = transform.position.y;
		uvs = this.gameObject.GetComponent<MeshFilter>().sharedMesh.uv;
		if(isDuplicatable) {
			sourceGO = this.gameObject;
		}
		var ms = GetComponent<MeshFilter>().sharedMesh;
		// A mesh without colours has no weights to deform by.
		if (ms.colors == null || ms.colors.Length == 0) {
			isUnscalable = true;
		}
	}

	public Vector3 currentSize {
		get {
			if (isUnscalable) {
				return FUtilities.GetBoundsOfHierarchy(gameObject, false).size;
			}
			return this.gameObject.GetComponent<MeshFilter>().sharedMesh.bounds.size;
		}
	}

	/// <summary>
	/// Example: "dum_shelf_heightm_300" gives typ "shelf".
	/// </summary>
	void SetLinkDummy(string _name)
	{
		linkDummy = _name;
		string[] partsOfName = linkDummy.Split('_');
		if(partsOfName.Length > 1)
		{
			typ = partsOfName[1];
		}
	}

	/// <summary>
	/// Remembers the current size, then returns to the size from Start; InitSaveSize restores the
	/// remembered size.
	/// </summary>
	void InitInitSize()
	{
		saveSize = currentSize;
		SetRootSize(initSize);
	}

	void InitSaveSize()
	{
		SetRootSize(saveSize);
	}

	GameObject rootGO
	{
		get
		{
			if(_rootGO == null)
			{
				_rootGO = GetRootFB(this.gameObject);
			}
			return _rootGO;
		}
		set
		{
			_rootGO = value;
		}
	}

	void InitRootSize(FurnitureBuilder fb)
	{
		fb.rootSize = saveSize;
		rootGO = fb.gameObject;
		// Releases any waiting SetRootNonZeroSize.
		inited = true;
	}

	void SetRootWidth(float width)
	{
		Vector3 curssz = currentSize;		
		curssz.x = width;
		SetRootSize(curssz);
	}

	void SetRootHeight(float height)
	{
		Vector3 curssz = currentSize;
		curssz.y = height;
		SetRootSize(curssz);
	}

	void SetRootDepth(float depth)
	{
		Vector3 curssz = currentSize;
		curssz.z = depth;
		SetRootSize(curssz);
	}

	/// <summary>
	/// Waits frame by frame for InitRootSize; zero components keep the current size. Example: (1.2,
	/// 0, 0) on (0.8, 0.7, 0.5) gives (1.2, 0.7, 0.5).
	/// </summary>
	IEnumerator SetRootNonZeroSize(Vector3 size)
	{
		while (!inited) {
			yield return null;
		}
		var fb = GetComponent<FurnitureBuilder>();
		if (fb != null) {
			fb.rootLotSize = size;
		}
		var crsz = currentSize;
		if (size.x != 0f) {
			crsz.x = size.x;
		}
		if (size.y != 0f) {
			crsz.y = size.y; 
		}
		if (size.z != 0f) {
			crsz.z = size.z;
		}
		SetRootSize(crsz);
	}

	void SetRootSize(Vector3 size) {
		// The old size is read before any child changes, so every SS carries the same old/new
		// pair.
		var crsz = currentSize;

		var fb = GetComponent<FurnitureBuilder>();
		if (fb != null) {
			fb.rootLotSize = size;
		}
		var _alls = gameObject.GetComponentsInChildren<FurnitureScaler>();
		foreach(FurnitureScaler scalescr in _alls) {
			CUtility.InvokeParams(scalescr, "SetScale", new object[] { new SS(crsz, size) });
		}
		ShiftDummyes(size - crsz);
	}

	void ShiftDummyes(Vector3 dsSize) {
		var dumList = GetDummyes(gameObject);
		foreach (var dum in dumList) {
			TryShiftByName(shiftDummiesByThis ? transform : null, dum.transform, dsSize);
		}
	}

	/// <summary>
	/// Recursively collects descendants whose name starts with "dum_", including those nested under
	/// other dummies.
	/// </summary>
	public static List<GameObject> GetDummyes(GameObject go) {
		if (go == null) {
			return null;
		}
		var res = new List<GameObject>();
		foreach (Transform tr in go.transform) {
			if (tr.name.IndexOf("dum_") == 0) {
				res.Add(tr.gameObject);
			}
			res.AddRange(GetDummyes(tr.gameObject));
		}
		return res;
	}

	public class SS
	{
		public Vector3 rootSize;
		public Vector3 newRootSize;
		public SS(Vector3 rS, Vector3 nRS)
		{
			rootSize = rS;
			newRootSize = nRS;
		}
	}

	void SetSize(Vector3 size)
	{
		Vector3 dsSize = (size - currentSize);
		if(isDuplicatable)
		{
			if(sourceGO == null)
			{
				sourceGO = this.gameObject;
			}
			sourceGO.SetActive(false);
			// Half the new root width, or half its depth when the root and source forward axes
			// differ by more than 60 degrees; the copy spans that distance either side of this
			// position.
			float dtDem = nRootSize.x * 0.5F;
			if (rootGO != null && Mathf.Abs(Vector3.Dot(rootGO.transform.forward, sourceGO.transform.forward)) < 0.5f) {
				dtDem = nRootSize.z * 0.5F;
			}
			GameObject go = UFWallsSolid.BuildWallFromMesh(sourceGO, transform.position - transform.forward * dtDem, transform.position + transform.forward * dtDem, sourceGO.name + "_DUP", false);
			go.transform.position = transform.position - transform.forward * dtDem;
			go.transform.SetParent(transform.parent);
		}
		else
		{
			Vector3[] verts = this.gameObject.GetComponent<MeshFilter>().sharedMesh.vertices;
			Color[] cls = this.gameObject.GetComponent<MeshFilter>().sharedMesh.colors;
			Vector2[] uv2s = null;
			if (addWorldSpaceUVMap && uvs != null) {
				uv2s = new Vector2[uvs.Length];
			}
			// On mismatch the vertices stay unchanged.
			if (cls.Length != verts.Length) {
				Debug.LogError(string.Format("Color count not equal vertex count(cols: {0}, verts: {1})", cls.Length, verts.Length));
			}
			else {
				for (int i = 0; i < verts.Length; i++) {
					// Example: r = 0.5 and a width change of 0.2 move x 0.4 to 0.5 and x -0.4 to
					// -0.5; Mathf.Sign(0) is 1, so vertices at zero move positive.
					Vector3 nV = new Vector3(
						verts[i].x + dsSize.x * cls[i].r * Mathf.Sign(verts[i].x),
						verts[i].y + dsSize.y * cls[i].g * Mathf.Sign(verts[i].y),
						verts[i].z + dsSize.z * cls[i].b * Mathf.Sign(verts[i].z)
					);
				
					verts[i] = nV;
					if (scaleUV && uvs != null) {
						// The sign comes from the already moved vertex.
						float nUvX = uvs[i].x - (dsSize.x * (cls[i].r * Mathf.Sign(verts[i].x) + kofUCoordShift));
						float delta = cls[i].g * Mathf.Sign(verts[i].y);
						float nUvY = uvs[i].y + (dsSize.y * delta) + globalDY;
						if(setV_Z)
						{
							nUvY = uvs[i].y - (dsSize.z * cls[i].b * Mathf.Sign(verts[i].z));
						}
						else if(setV_X)
						{
							nUvY = uvs[i].y + (dsSize.x * (cls[i].r * Mathf.Sign(verts[i].x) + kofUCoordShift));
							nUvX = uvs[i].x - (dsSize.y * delta) + globalDY;
						}

						uvs[i] = new Vector2(nUvX, nUvY);

						if (addWorldSpaceUVMap) {
							// The UV is treated as a negated local XZ point and its world XZ
							// becomes the UV.
							var worldPoint = transform.TransformPoint(new Vector3(-uvs[i].x, 0f, -uvs[i].y));
							uv2s[i] = new Vector2(worldPoint.x, worldPoint.z);
						}
					}
				}
			}
			if(scaleUV)
			{
				globalDY = 0;
			}

			// MeshFilter.mesh gives this object its own mesh copy, so the shared asset is not
			// edited and later sharedMesh reads see the copy.
			var mesh = this.gameObject.GetComponent<MeshFilter>().mesh;

			if (uvs == null) {
				Debug.LogFormat("Mesh {0} hasn't uvs", mesh.name);
			}
			mesh.vertices = verts;
			if(scaleUV) {
				if (addWorldSpaceUVMap && uv2s != null) {
					mesh.uv = uv2s;
				} else if (uvs != null) {
					mesh.uv = uvs;
				}
			}

			mesh.RecalculateBounds();

			var mc = gameObject.GetComponent<MeshCollider>();
			if (mc != null) {
				// Keeps the collider in step with the new shape.
				mc.sharedMesh = mesh;
			}
		}
		TryShiftByName(null, transform, dsSize);
		if(!string.IsNullOrEmpty(typ))
		{
			// Objects whose name contains "on" plus typ rise with the height change in world
			// space.
			List<GameObject> onObjects = CUtility.GetObjectsByContainsName(this.gameObject, "on" + typ);
			for(int i = 0; i < onObjects.Count; i++)
			{
				onObjects[i].transform.Translate(Vector3.up * dsSize.y, Space.World);
			}
		}
	}

	/// <summary>
	/// Looks at the first triangle containing idx whose centroid offset has a part along axis.
	/// Returns 1 if that part points the same way as the U offset from the UV centroid, and -1 if
	/// not; returns 1 if no triangle qualifies.
	/// </summary>
	float GetVertexByUVSign(Mesh ms, int idx, Vector3 axis)
	{
		float ret = 1f;     
		Vector3 vItem = ms.vertices[idx];
		Vector2 uvItem = ms.uv[idx];
		for ( int i = 0 ; i < ms.triangles.Length ; i += 3 )
		{
			var vIdx1 = ms.triangles[i];
			var vIdx2 = ms.triangles[i + 1];
			var vIdx3 = ms.triangles[i + 2];
			if (vIdx1 == idx || vIdx2 == idx || vIdx3 == idx) {
				Vector3 v1 = ms.vertices[vIdx1];
				Vector3 v2 = ms.vertices[vIdx2];
				Vector3 v3 = ms.vertices[vIdx3];

				Vector3 avgV = (v1 + v2 + v3) / 3f;

				Vector2 uv1 = ms.uv[vIdx1];
				Vector2 uv2 = ms.uv[vIdx2];
				Vector2 uv3 = ms.uv[vIdx3];

				Vector2 avgUV = (uv1 + uv2 + uv3) / 3f;

				if((vItem - avgV).magnitude != 0f)
				{
					Vector3 delta = Vector3.Project(vItem - avgV, axis);
					if(delta.magnitude != 0f)
					{
						float deltaSign = Mathf.Sign(Vector3.Dot(axis, delta));
						float uvSign = Mathf.Sign((uvItem - avgUV).x);
						if(deltaSign == uvSign)
						{
							return 1f;
						}
						return -1f;
					}
				}
			}
		}
		return ret;
	}

	public static void TryShiftByName(Transform tr, Vector3 dsSize) {
		TryShiftByName(null, tr, dsSize);
	}

	/// <summary>
	/// A tag such as "colr_5" moves the object by the size change times 5 times 0.1 on that axis,
	/// away from the origin. Example: a width change of 0.2 on a negative local x moves it by -0.1.
	/// The value token is skipped.
	/// </summary>
	public static void TryShiftByName(Transform root, Transform tr, Vector3 dsSize)
	{
		Vector3 ret = Vector3.zero;
		string[] partsOfName = tr.gameObject.name.Split('_');
		for(int i = 0; i < partsOfName.Length; i++)
		{
			float shiftVal = 0F;
			if(partsOfName[i] == "colr")
			{
				if(partsOfName.Length > i + 1 && Single.TryParse(partsOfName[i + 1], out shiftVal))
				{
					ret.x = dsSize.x * shiftVal * 0.1f;
				}
				i++;
			}
			else if(partsOfName[i] == "colg")
			{
				if(partsOfName.Length > i + 1 && Single.TryParse(partsOfName[i + 1], out shiftVal))
				{
					ret.y = dsSize.y * shiftVal * 0.1f;
				}
				i++;
			}
			else if(partsOfName[i] == "colb")
			{
				if(partsOfName.Length > i + 1 && Single.TryParse(partsOfName[i + 1], out shiftVal))
				{
					ret.z = dsSize.z * shiftVal * 0.1f;
				}
				i++;
			}
		}
		// With a root, the side and the shift use root-local space; otherwise the parent's.
		if (root != null) {
			var local = root.InverseTransformPoint(tr.position);
			ret.x *= Mathf.Sign(local.x);
			ret.y *= Mathf.Sign(local.y);
			ret.z *= Mathf.Sign(local.z);
			tr.position = root.TransformPoint(local + ret);
		} else {
			ret.x *= Mathf.Sign(tr.localPosition.x);
			ret.y *= Mathf.Sign(tr.localPosition.y);
			ret.z *= Mathf.Sign(tr.localPosition.z);
			tr.localPosition += ret;
		}
	}

	/// <summary>
	/// Reapplies the current size, which reruns the linkDummy rules.
	/// </summary>
	void ResetLastScale()
	{
		SetScaleV(currentSize);
	}

	void SetScale(SS oScale)
	{
		var rSize = oScale.rootSize;
		nRootSize = oScale.newRootSize;

		var shSize = currentSize;

		// Keeps this piece's margin to the root. Example: root 1.0, piece 0.9, new root 1.4 gives
		// 1.3.
		var scaledRootSz = nRootSize - (rSize - shSize);

		SetScaleV(scaledRootSz);
	}

	/// <summary>
	/// heightm/widthm set millimetres, heightp/widthp set tenths of the new root size, and
	/// reducewm/reducehm subtract millimetres, in token order. Example: "widthp_5_reducewm_20" with
	/// root width 1.2 gives 0.58.
	/// </summary>
	void SetScaleV(Vector3 nSize) {
		if(!string.IsNullOrEmpty(linkDummy)) {
			string[] partsOfName = linkDummy.Split('_');
			for(int i = 0; i < partsOfName.Length; i++) {
				float size = 1f;
				if(partsOfName[i] == "heightm") {
					if(partsOfName.Length > i + 1 && Single.TryParse(partsOfName[i + 1], out size)) {
						nSize.y = size * 0.001f;
					}
				}
				else if(partsOfName[i] == "heightp") {
					if(partsOfName.Length > i + 1 && Single.TryParse(partsOfName[i + 1], out size)) {
						nSize.y = nRootSize.y * size * 0.1f;
					}
				}

				size = 1f;
				if(partsOfName[i] == "widthm") {
					if(partsOfName.Length > i + 1 && Single.TryParse(partsOfName[i + 1], out size)) {
						nSize.x = size * 0.001f;
					}
				}
				else if(partsOfName[i] == "widthp") {
					if(partsOfName.Length > i + 1 && Single.TryParse(partsOfName[i + 1], out size)) {
						nSize.x = nRootSize.x * size * 0.1f;
					}
				}

				size = 0f;
				if(partsOfName[i] == "reducewm") {
					if(partsOfName.Length > i + 1 && Single.TryParse(partsOfName[i + 1], out size)) {
						nSize.x -= size * 0.001f;
					}
				}

				size = 0f;
				if(partsOfName[i] == "reducehm") {
					if(partsOfName.Length > i + 1 && Single.TryParse(partsOfName[i + 1], out size)) {
						nSize.y -= size * 0.001f;
					}
				}
			}
        }
		SetSize(nSize);
    }

}
