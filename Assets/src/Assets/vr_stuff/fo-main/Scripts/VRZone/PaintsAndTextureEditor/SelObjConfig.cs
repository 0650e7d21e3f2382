/*
 * Describes one selected painting target: furniture as a whole (dummy "-root-"), replaced
 * furniture under a named dummy, or a material surface. CurrentLot finds the lot the target shows
 * now, using the same rules as PaintItem.UpdateSurfaces, and caches it once the result is
 * non-empty. RoomId returns the object's room id, or -1 when the object has no room.
 */
using UnityEngine;

public class SelObjConfig {
	public enum SelType {
		None,
		Material,
		ReplacedFurniture,
		Furniture
	}

	public SelObjConfig() {}

	public SelObjConfig(POPObject _pobj, GameObject _target, string _dummName, string _lotsCatalogType) {
		pobj = _pobj;
		type = SelType.ReplacedFurniture;
		target = _target;
		dummName = _dummName;
		lotsCatalogType = _lotsCatalogType;
	}

	public SelObjConfig(POPObject _pobj, GameObject _target, string _lotsCatalogType) {
		pobj = _pobj;
		type = SelType.Furniture;
		target = _target;
		dummName = "-root-";
		lotsCatalogType = _lotsCatalogType;
	}

	public SelObjConfig(POPObject _pobj, MeshMatConfig _mmc) {
		pobj = _pobj;
		type = SelType.Material;
		meshMatConfig = _mmc;
	}

	public string dummName;
	public string lotsCatalogType;
	public GameObject target;
	public MeshMatConfig meshMatConfig;
	public SelType type;
	public POPObject pobj;
	private string currLotId = string.Empty;

	public string CurrentLot {
		get {
			// Only a non-empty result is cached, so an empty lookup is repeated on the next read.
			if (!string.IsNullOrEmpty (currLotId))
				return currLotId;
			if (type == SelType.ReplacedFurniture || type == SelType.Furniture) {
				// For the "-root-" dummy this is the object's own lot; for any other dummy it is
				// the object's "s_re" option for that dummy.
				currLotId = dummName.Equals("-root-")
					? pobj.lot.id : (pobj as SurfacedObject).GetOption(string.Format ("s_re{0}", dummName), string.Empty).ToString();
			} else if (type == SelType.Material) {
				ShowHintClickMe sh = meshMatConfig.mr.gameObject.GetComponent<ShowHintClickMe> ();
				// A material lot is used only when the hint points at an object that carries a
				// MaterialSetter and the lot id does not contain "def".
				if (sh != null && sh.forGO != null && sh.forGO.GetComponent<MaterialSetter> () != null) {
					Lot lot = meshMatConfig.setupedLot;
					if (lot != null) {
						if (!lot.id.Contains ("def")) {
							currLotId = lot.id;
						}
					}
				}
			}
			return currLotId;
		}
	}

	public int RoomId {
		get {
			if (pobj.myRoom != null) {
				return pobj.myRoom.id;
			}
			return -1;
		}
	}
}
