/*
 * Builds the specification and estimate data for a plan: it counts furniture, windows and doors by
 * lot id, sums the covered area of surface materials per room, and writes floors, rooms, walls,
 * openings and cameras into nested Hashtables that are encoded as JSON. CalculateSpecification
 * drives the Get*Specification methods, and they share IncludeInfoFromColors for material totals.
 * ExportEstimate is a separate path. It uses LotToEstimate for every catalog entry and
 * CollectWallInfo for each wall side. All methods are static and work only on the objects passed
 * in, so calls can be made in any order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class SpecificationManager : MonoBehaviour {
	/// <summary>
	/// Возвращает все объекты находящиеся в помещении room.
	/// </summary>
	/// <returns>Возвращает массив типа jsSpecificationElement[].</returns>
	/// <param name="room">Room.</param>
	public static jsSpecificationElement[] GetObjectsSpecification(Room room) {
		// Takes every furniture item on the room's floor and keeps only those whose myRoom id
		// equals room.id, so rooms are matched by id, not by reference.
		List<FurnitureControl> furns = room.myFloor.furnitures;
		// Non-composite pieces are grouped by lot id and their value counts instances. For
		// example, three chairs sharing one lot id give one element with value 3.
		Dictionary<string, jsSpecificationElement> res = new Dictionary<string, jsSpecificationElement>();
		// Composite pieces are never grouped. Each becomes its own element because it carries its
		// own compositeSpecData and materials.
		List<jsSpecificationElement> outer = new List<jsSpecificationElement>();
		if(furns != null) {
			for (int i = 0; i < furns.Count; i++) {
				if(furns[i].myRoom != null) {
					if(furns[i].myRoom.id == room.id) {
						if(furns[i].lot.isComposite) {
							jsSpecificationElement jse = new jsSpecificationElement(furns[i].lot, 1);
							jse.data = furns[i].compositeSpecData;
							// Passing null as the user dictionary sends surfaces with a "u_" lot
							// id into the regular branch of IncludeInfoFromColors, so they are
							// listed with the other materials of the piece.
							var linp = new Dictionary<string, jsSpecificationElement>();
							IncludeInfoFromColors(furns[i].GetColors(), linp, null);
							jse.materials = linp.Values.ToArray();
							jse.article = furns[i].lot.article;
                            jse.brandId = furns[i].lot.brandsId;
                            outer.Add(jse);
						} else if(res.ContainsKey(furns[i].lot.id)) {
							res[furns[i].lot.id].value++;
						} else {
							var jse = new jsSpecificationElement(furns[i].lot, 1);
							jse.article = furns[i].lot.article;
                            jse.brandId = furns[i].lot.brandsId;
							res.Add(furns[i].lot.id, jse);
						}
					}
				}
			}
		}
		// Composite elements come first in the result, followed by the grouped elements in
		// dictionary value order.
		outer.AddRange(res.Values);
		return outer.ToArray();
	}

	/// <summary>
	/// Возвращает все объекты находящиеся вне комнат на этаже floor.
	/// </summary>
	/// <returns>Возвращает массив типа jsSpecificationElement[].</returns>
	/// <param name="floor">Floor.</param>
	public static jsSpecificationElement[] GetObjectsSpecification(Floor floor) {
		List<FurnitureControl> furns = floor.furnitures;
		Dictionary<string, jsSpecificationElement> res = new Dictionary<string, jsSpecificationElement>();
		List<jsSpecificationElement> outer = new List<jsSpecificationElement>();
		if(furns != null) {
			for (int i = 0; i < furns.Count; i++) {
				// Only furniture with no room is counted, which complements the room overload: a
				// piece on the floor appears in exactly one of the two.
				if(furns[i].myRoom == null) {
					if(furns[i].lot.isComposite) {
							jsSpecificationElement jse = new jsSpecificationElement(furns[i].lot, 1);
							jse.data = furns[i].compositeSpecData;
							var linp = new Dictionary<string, jsSpecificationElement>();
							IncludeInfoFromColors(furns[i].GetColors(), linp, null);
							jse.materials = linp.Values.ToArray();
							jse.article = furns[i].lot.article;
                            jse.brandId = furns[i].lot.brandsId;
							outer.Add(jse);
					} else if (res.ContainsKey(furns[i].lot.id)) {
						res[furns[i].lot.id].value++;
                    }  else {
                        var jse = new jsSpecificationElement(furns[i].lot, 1);
                        jse.article = furns[i].lot.article;
                        jse.brandId = furns[i].lot.brandsId;
                        res.Add(furns[i].lot.id, jse);
                    }
                }
            }
		}
		outer.AddRange(res.Values);
		return outer.ToArray();
	}

	/// <summary>
	/// Возвращает все окна на этаже floor.
	/// </summary>
	/// <returns>Возвращает массив типа jsSpecificationElement[].</returns>
	/// <param name="floor">Floor.</param>
	public static jsSpecificationElement[] GetWindowsSpecification (Floor floor) {
		Dictionary<string, jsSpecificationElement> res = new Dictionary<string, jsSpecificationElement>();
		// A null floor yields an empty array rather than null, so callers can iterate the result
		// directly.
		if(floor == null) return res.Values.ToArray();
		List<UFWallsPlan> walls = floor.walls;
		if(walls != null) {
			for (int i = 0; i < walls.Count; i++) {
				List<UFWindow> windows = walls[i].Windows;
				if(windows != null) {
					for (int j = 0; j < windows.Count; j++) {
						if(windows[j] != null) {
							// Windows are grouped by lot id, with value counting how many windows
							// on all walls of the floor use that lot.
							if(res.ContainsKey(windows[j].lot.id)) {
								res[windows[j].lot.id].value++;
							} else {
								var jse = new jsSpecificationElement(windows[j].lot, 1);
								res.Add(windows[j].lot.id, jse);
							}
						}
					}
				}
			}
		}
		return res.Values.ToArray();
	}

	/// <summary>
	/// Возвращает все двери на этаже floor.
	/// </summary>
	/// <returns>Возвращает массив типа jsSpecificationElement[].</returns>
	/// <param name="floor">Floor.</param>
	public static jsSpecificationElement[] GetDoorsSpecification (Floor floor) {
		var res = new Dictionary<string, jsSpecificationElement>();
		if(floor == null) return res.Values.ToArray();
		List<UFWallsPlan> walls = floor.walls;
		if(walls != null) {
			for (int i = 0; i < walls.Count; i++) {
				List<UFDoor> doors = walls[i].Doors;
				if(doors != null) {
					for (int j = 0; j < doors.Count; j++) {
						if(doors[j] != null) {
							// Doors are counted by lot id in the same way as windows.
							if(res.ContainsKey(doors[j].lot.id)) {
								res[doors[j].lot.id].value++;
							} else {
								var jse = new jsSpecificationElement(doors[j].lot, 1);
								res.Add(doors[j].lot.id, jse);
							}
						}
					}
				}
			}
		}
		return res.Values.ToArray();
	}

	/// <summary>
	/// Возвращает все покрытия заданой комнаты <see cref="Room"/> и стен ей принадлежащих.
	/// </summary>
	/// <returns>Возвращает массив типа jsSpecificationElement[].</returns>
	/// <param name="room">Room.</param>
	public static jsSpecificationElement[] GetRoomMaterialsSpecification(FSFlat flat, Room room, ref jsSpecificationElement[] userMats) {
		var res = new Dictionary<string, jsSpecificationElement>();
		var userRes = new Dictionary<string, jsSpecificationElement>();
		// The room is located in the flat by id across every floor. Its own surface colors come
		// from the matched entry r, while the walls are read from the passed room.
		for (int i = 0; i < flat.floors.Count; i++) {
			var currFloor = flat.floors[i];
			if(currFloor != null && currFloor.rooms != null) {
				for (int j = 0; j < currFloor.rooms.Count; j++) {
					var r = currFloor.rooms[j];
					if(room.id == r.id) {
						IncludeInfoFromColors(r.colors, res, userRes);
						for (int k = 0; k < room.walls.Count; k++) {
							var w = room.walls[k];
							// Walls that are null or have a solidWallCommonPart are skipped, as
							// are walls whose GetColors returns null or an empty list.
							if(w == null || w.solidWallCommonPart != null) continue;
							List<FSSurface> colors = w.GetColors();
							if(colors != null) {
								if(colors.Count <= 0) continue;
							} else {
								continue;
							}
							// A wall has two sides. When this room owns part 1, only surfaces
							// whose containerId contains "_p1" are kept. Example: [a_p1, b_p2,
							// c_p1] removes index 1, z steps back to 1, and then c_p1 is kept.
							if(w.roomForPart1!=null && w.roomForPart1.id == room.id) {
								for(int z=0; z<colors.Count; z++) {
									if (colors[z].containerId.Contains("_p1")) {
										continue;
									}
									else {
										colors.RemoveAt(z);
										// Stepping z back compensates for RemoveAt shifting later
										// items down one place; without it the item after each
										// removed one would be skipped.
										z--;
									}
								}
								IncludeInfoFromColors(colors, res, userRes);
							} else if(w.roomForPart2 != null && w.roomForPart2.id == room.id) {
								for(int z=0; z<colors.Count; z++) {
									if (colors[z].containerId.Contains("_p2")) {
										continue;
									} else {
										colors.RemoveAt(z);
										z--;
									}
								}
								IncludeInfoFromColors(colors, res, userRes);
							} else {
                                //did not find room for wall - skip counting
								continue;
                            }
                        }
						// This break leaves only the room loop of the current floor; the remaining
						// floors are still scanned.
						break;
                    }
                }
            }
        }
		// The user-defined materials are handed back through the ref parameter, and the regular
		// materials are returned.
		userMats = userRes.Values.ToArray();
		return res.Values.ToArray();
    }

	/// <summary>
	/// Adds each surface's area to an entry keyed by lot id. For example, two surfaces with the
	/// same lot and areas 4.5 and 2 give value 6.5. Surfaces that are null, have no lot, or use the
	/// ids "default", "floor" or "ceil" are ignored. Lots that CatalogObjectStatic.FindLotById
	/// cannot find are dropped when they are first met.
	/// </summary>
	private static void IncludeInfoFromColors(List<FSSurface> colors, Dictionary<string, jsSpecificationElement> res, Dictionary<string, jsSpecificationElement> resUser) {
		if(colors == null) return;
		for (int i = 0; i < colors.Count; i++) {
			if(colors[i] == null || colors[i].lot == null || colors[i].lot.id.Equals("default") ||
				colors[i].lot.id.Equals("floor") || colors[i].lot.id.Equals("ceil")) continue;
			float currArea = colors[i].area;
			// IndexOf(...) == 0 means the id starts with "u_", so inside this branch the
			// StartsWith test below always holds and the prefix is stripped. For example, "u_77"
			// is stored with id "77", while the dictionary key keeps the full id.
			if(colors[i].lot.id.IndexOf("u_") == 0 && resUser != null) {
				if(resUser.ContainsKey(colors[i].lot.id)) {
					resUser[colors[i].lot.id].value += currArea;
				} else {
					var l = CatalogObjectStatic.FindLotById(colors[i].lot.id);
                    if (l != null)
                    {
                        jsSpecificationElement jse = new jsSpecificationElement();
                        jse.id = colors[i].lot.id.StartsWith("u_") ? colors[i].lot.id.Substring(2) : colors[i].lot.id;
                        jse.value = currArea;
                        jse.name = l.caption;
                        resUser.Add(colors[i].lot.id, jse);
                    }
				}
			} else {
				if(res.ContainsKey(colors[i].lot.id)) {
					res[colors[i].lot.id].value += currArea;
				} else {
					var l = CatalogObjectStatic.FindLotById(colors[i].lot.id);
					if(l != null) {
						jsSpecificationElement jse = new jsSpecificationElement(l, currArea);
						jse.article = l.article;
						// Type is the containerId of the first surface that created the entry;
						// later surfaces with the same lot only add area.
						jse.type = colors[i].containerId;
						res.Add(colors[i].lot.id, jse);
					}
				}
			}
		}
	}

	private static jsSpecificationElement[] lastCalculatedMaterialsSpecification;

	private static jsSpecificationElement[] lastCalculatedUserMaterialsSpecification;
	/// <summary>
	/// Вычисляет спецификацию исходя из заданных параметров.
	/// </summary>
	/// <returns>Возвращает объект типа SpecificationInfo.</returns>
	/// <param name="floor">Floor.</param>
	/// <param name="conf">Conf.</param>
	public static SpecificationInfo CalculateSpecification(Floor floor, FSFlat conf) {
		// Doors and windows are counted for the whole floor, while materials and objects are
		// counted per room.
		SpecificationInfo outer = new SpecificationInfo();
		outer.doors = GetDoorsSpecification(floor);
		outer.windows = GetWindowsSpecification(floor);
		float ca = 0;
		var spRooms = new List<SpecificationRoom>();
		if(floor != null && floor.rooms != null) {
			for (int i = 0; i < floor.rooms.Count; i++) {
				if(floor.rooms[i] == null) continue;
                if (floor.rooms[i] == null || floor.rooms[i] == null) continue;
				// Rooms whose GameObject is inactive are left out of both the room list and
				// commonArea.
				if(!floor.rooms[i].gameObject.activeSelf) continue;
				SpecificationRoom spR = new SpecificationRoom();
				// Names are numbered by the count of rooms already included, so skipped rooms
				// leave no gaps. For example, with the second of three rooms inactive, the result
				// is "Room 1" and "Room 2".
				spR.name = "Room " + (spRooms.Count+1);
				spR.area = floor.rooms[i].realArea;
				// The flat conf is only used to look the room up by id. The user materials are
				// written straight into spR.customMaterials.
				spR.materials = GetRoomMaterialsSpecification(conf, floor.rooms[i], ref spR.customMaterials);
				spR.objects = GetObjectsSpecification(floor.rooms[i]);
				spRooms.Add(spR);
				ca += spR.area;
			}
		}
		outer.rooms = spRooms.ToArray();
		outer.commonArea = ca;
		// outObjects stays at its default value when the floor or its furniture list is null.
		if(floor != null && floor.furnitures != null) {
			outer.outObjects = GetObjectsSpecification(floor);
		}
		outer.version = "3.0";
		return outer;
	}

	/// <summary>
	/// Извлекает конкретные данные объекта Lot.
	/// </summary>
	/// <returns>Возвращает хеш таблицу содержащую даннее выбранного объекта Lot.</returns>
	/// <param name="l">Lot объект имеющий необходимые данные.</param>
	/// <param name="id">Id объекта.</param>
	/// <param name="group">Тип объекта.</param>
	/// <param name="filters">Описания всех фильтров товара.</param>
	private static Hashtable LotToEstimate(Lot l, int id, string group, string filters) {
		// Id and group are always present. Caption, article, preview and lotId are added only for
		// a non-null lot. The caption is prefixed with the filters string, whose filter names each
		// end in a space.
		Hashtable outer = new Hashtable {
			{ "id", id },
			{ "group", group }
		};
		if(l != null) {
			outer.Add("caption", filters + l.caption);
			outer.Add("article", l.article);
			outer.Add("preview", WWWHelper.CheckURL(l.preview));
			outer.Add("lotId", l.id);
		}
		return outer;
	}

	//==========================GENERATE ESTIMATE==========================//
	/// <summary>
	/// Метод для создания Json строки для сметы из проекта.
	/// </summary>
	/// <returns>Возвращает описание сметы проекта в JSON <see cref="System.String"/>.</returns>
	/// <param name="flat">flat - описание параметров для сметы.</param>
	public static string ExportEstimate(Flat flat) {
		// A null flat or a flat with no floors gives an empty string instead of JSON.
		if(flat == null || flat.floors == null || flat.floors.Count <= 0) return string.Empty;
		Hashtable jsonH = new Hashtable();
		var parsedFloorsArr = new ArrayList();
		for (int j = 0; j < flat.floors.Count; j++) {
			var parsedF = new Hashtable();
			var currFloor = flat.floors[j];
			float flatFloorArea = 0;
			parsedF.Add("name", currFloor.name);
			parsedF.Add("floorIndex", j + 1);
			parsedF.Add("id", currFloor.id);
            // Furniture is bucketed by room id, with -1 for pieces outside any room. Bucket -1
            // goes on the floor here, and the other buckets are attached to their rooms in the
            // room loop below.
            var floorFurns=new Dictionary<int, ArrayList>();
			//furnitures
			if(currFloor.furnitures != null) {
				for (int k = 0; k < currFloor.furnitures.Count; k++) {
					var fc = currFloor.furnitures[k];
					// Furniture whose lot has the VRStairPortal or VRStartPosition modifier is
					// left out of the estimate.
					if(fc.lot.HasModifier("VRStairPortal") || fc.lot.HasModifier("VRStartPosition")) continue;
                    var furn = LotToEstimate(fc.lot, fc.id, fc.lot.groupType.ToString(), string.Empty);
                    furn.Add("size", fc.Size.ToHashtable());
					// For composite lots, GetCompositeData writes extra fields into the same furn
					// table.
					if(fc.lot.isComposite) fc.GetCompositeData(furn);
					if(fc.MyWall != null) furn.Add("onWall", fc.MyWall.id);
					int rId = -1;
					if(fc.myRoom != null) rId = fc.myRoom.id;
					if(floorFurns.ContainsKey(rId))
						floorFurns[rId].Add(furn);
					else {
						var furns = new ArrayList();
						furns.Add(furn);
						floorFurns.Add(rId, furns);
					}
				}
				if(floorFurns.ContainsKey(-1)) parsedF.Add("furnitures", floorFurns[-1]);
            }
			//doors
			var sortedDoors = currFloor.GetSortedDoors();
			//windows
			var sortedWindows = currFloor.GetSortedWindows();
			//rooms
			if(currFloor.rooms != null) {
				var parsedRoomsArr = new ArrayList();
				var smallRoomsArr = new ArrayList();
				for (int r = 0; r < currFloor.rooms.Count; r++) {
					var room = currFloor.rooms[r];
					if(room == null || room==null) continue;
					if(!room.gameObject.activeSelf) continue;
					var parsedRoom = new Hashtable();
					parsedRoom.Add("id", room.id);
					parsedRoom.Add("name", LanguageManager.GetTranslateWord(room.translateKeySType));
					parsedRoom.Add("roomArea", room.realArea);
					//plinth
					if(room.plinthLot != null && room != null) {
						var pLot = room.plinthLot;
						var plinth = LotToEstimate(pLot, 0, CatalogType.Plinths.ToString(), string.Empty);
						if(room.plinthsPoints != null) {
							plinth.Add("outCornersCount", room.outPlinthCornersCount);
							plinth.Add("inCournersCount", room.inPlinthCornersCount);
							plinth.Add("length", room.plinthLength);
							plinth.Add("stopCount", room.stopPlinthCount);
						} else {
							plinth.Add("warning", "Need to go to 3D to get more data about plinth.");
						}
						parsedRoom.Add("plinth", plinth);
					}
					//plinth ceil
					if(room.plinthCeilLot != null && room != null) {
						var pLot = room.plinthCeilLot;
						var plinth = LotToEstimate(pLot, 0, CatalogType.PlinthsCeil.ToString(), string.Empty);
						if(room.plinthsPoints != null) {
							plinth.Add("outCornersCount", room.outPlinthCeilCornersCount);
							plinth.Add("inCournersCount", room.inPlinthCeilCornersCount);
							plinth.Add("length", room.plinthCeilLength);
							plinth.Add("stopCount", room.stopPlinthCeilCount);
						} else {
							plinth.Add("warning", "Need to go to 3D to get more data about plinth.");
						}
						parsedRoom.Add("plinthCeil", plinth);
					}
					// The floor area also includes rooms that later go into smallRooms.
					flatFloorArea += room.realArea;
					//walls
					var parsedWalls = new ArrayList();
					float perimetr = 0;
					float wallsArea = 0;
					for (int w = 0; w < room.walls.Count; w++) {
						var wall = room.walls[w];
						if(wall.solidWallCommonPart != null) continue;
						var parsedWall = new Hashtable();
						parsedWall.Add("id", wall.id);
						// The side of the wall facing this room is chosen by comparing the ids of
						// roomForPart1 and roomForPart2. CollectWallInfo then adds that side's
						// area and length to the running totals.
						if(wall.roomForPart1 != null && wall.roomForPart1.id == room.id)
							CollectWallInfo(wall, "_p1", ref parsedWall, ref wallsArea, ref perimetr);
						else if(wall.roomForPart2 != null && wall.roomForPart2.id == room.id)
							CollectWallInfo(wall, "_p2", ref parsedWall, ref wallsArea, ref perimetr);
						else {
							// When neither side belongs to the room, the area is the distance
							// between the end points times the height. For example, points 4 apart
							// and height 2.7 give area 10.8 and add 4 to the perimeter.
							float ar = (wall.pointEnd.thisTransform.position - wall.pointStart.thisTransform.position).magnitude * wall.height;
							parsedWall.Add("area", ar);
							wallsArea += ar;
							perimetr += (wall.pointEnd.thisTransform.position - wall.pointStart.thisTransform.position).magnitude;
						}
						parsedWall.Add("height", wall.height);
						parsedWalls.Add(parsedWall);
					}
					parsedRoom.Add("wallsArea", wallsArea);
					parsedRoom.Add("perimeter", perimetr);
					//floor material
					var floorM = room.GetMatWithId("floor");
					// Floor material is exported unless it is "default". Its caption prefix is
					// built only from filters in the group with id 5 that the lot has.
					if(floorM != null && floorM.lot != null && floorM.lot.id != "default") {
						string flfilters = string.Empty;
						foreach(var fg in FiltersManager.GetLotFilters(floorM.lot)) {
							if(fg.id != 5) continue;
							for (int i = 0; i < fg.filters.Count; i++) {
								if(floorM.lot.filters.Contains(fg.filters[i].id)) {
									flfilters += fg.filters[i].name + " ";
								}
							}
						}
						var fl = LotToEstimate(floorM.lot, 0, CatalogType.MaterialFloor.ToString(), flfilters);
						parsedRoom.Add("floorMaterial", fl);
					}
					//celing material
					var ceilM = room.GetMatWithId("ceil");
					if(ceilM != null && ceilM.lot != null && ceilM.lot.id != "default") {
						string cefilters = string.Empty;
						foreach(var fg in FiltersManager.GetLotFilters(ceilM.lot)) {
							if(fg.id != 5) continue;
							for (int i = 0; i < fg.filters.Count; i++) {
								if(ceilM.lot.filters.Contains(fg.filters[i].id)) {
									cefilters += fg.filters[i].name + " ";
								}
							}
						}
						var ce = LotToEstimate(ceilM.lot, 0, CatalogType.MaterialCeil.ToString(), cefilters);
						parsedRoom.Add("ceilMaterial", ce);
					}
					parsedRoom.Add("walls", parsedWalls);
					if(floorFurns != null && floorFurns.ContainsKey(room.id)) parsedRoom.Add("furnitures", floorFurns[room.id]);
					// Rooms with realArea below 0.7 are listed under smallRooms instead of rooms.
					// Both lists are omitted when empty.
					if(room.realArea < 0.7f) smallRoomsArr.Add(parsedRoom);
					else parsedRoomsArr.Add(parsedRoom);
				}
				if(parsedRoomsArr.Count > 0) parsedF.Add("rooms", parsedRoomsArr);
				if(smallRoomsArr.Count > 0) parsedF.Add("smallRooms", smallRoomsArr);
				// floorArea is written only when the floor has a rooms list.
				parsedF.Add("floorArea", flatFloorArea);
			}
			//walls with doors and windows
			if(currFloor.rooms != null && currFloor.walls != null) {
				var dArr = new ArrayList();
				var wArr = new ArrayList();
				for (int w = 0; w < currFloor.walls.Count; w++) {
					var wall = currFloor.walls[w];
					if(wall == null) continue;
					//doors
					if(wall.Doors != null && wall.Doors.Count > 0) {
						for (int d = 0; d < wall.Doors.Count; d++) {
							var door = wall.Doors[d];
							if(door == null) continue;
							var parsedDoor = LotToEstimate(door.lot, door.id, door.lot.groupType.ToString(), string.Empty);
							parsedDoor.Add("width", door.width);
							parsedDoor.Add("height", door.height);
							if(door.myRoom != null) {
								parsedDoor.Add("roomId", door.myRoom.id);
							}
							// roomId1 and roomId2 record the rooms on each side of the door's
							// wall, besides the door's own myRoom.
							if(door.myWall.roomForPart1 != null) {
								parsedDoor.Add("roomId1", door.myWall.roomForPart1.id);
							}
							if(door.myWall.roomForPart2 != null) {
								parsedDoor.Add("roomId2", door.myWall.roomForPart2.id);
							}
							parsedDoor.Add("indexOnPlan", sortedDoors.IndexOf(door) + 1);
							dArr.Add(parsedDoor);
						}
					}
					//windows
					if(wall.Windows != null && wall.Windows.Count > 0) {
						for (int wi = 0; wi < wall.Windows.Count; wi++) {
							var window = wall.Windows[wi];
							if(window == null) continue;
							var parsedWindow = LotToEstimate(window.lot, window.id, window.lot.groupType.ToString(), string.Empty);
							parsedWindow.Add("width", window.width);
							parsedWindow.Add("height", window.height);
							if(window.myRoom != null) {
								parsedWindow.Add("roomId", window.myRoom.id);
							}
							if(window.myWall.roomForPart1 != null) {
								parsedWindow.Add("roomId1", window.myWall.roomForPart1.id);
							}
							if(window.myWall.roomForPart2 != null) {
								parsedWindow.Add("roomId2", window.myWall.roomForPart2.id);
							}
							parsedWindow.Add("indexOnPlan", sortedWindows.IndexOf(window) + 1);
							wArr.Add(parsedWindow);
						}
					}
				}
				if(dArr.Count > 0) parsedF.Add("doors", dArr);
				if(wArr.Count > 0) parsedF.Add("windows", wArr);
			}
			//cameras
			var panos = CamerasManager.PanoCameras(flat);
			if(panos != null && panos.Count > 0) {
				var panosArr = new ArrayList();
				for (int p = 0; p < panos.Count; p++) {
					var panoCam = new Hashtable();
					panoCam.Add("id", panos[p].id);
					Room room = Room.GetRoomUnderPoint(panos[p].position, 1000f);
					if(room != null) panoCam.Add("roomId", room.id);
					panosArr.Add(panoCam);
				}
				parsedF.Add("cameras", panosArr);
			}
			parsedFloorsArr.Add(parsedF);
		}
		jsonH.Add("floors", parsedFloorsArr);
		jsonH.Add("version", "1.0");
		// The whole tree is encoded once, after every floor has been added.
		return JSON.JsonEncodeH(jsonH, true);
	}

	/// <summary>
	/// Counts the material entries whose key contains the side suffix. With at most one, it looks
	/// up the single material "wall3d_" + id + suffix and writes it as "material" and also as a
	/// list item with an area. With more, every matching material is listed with a running counter
	/// as id, and their areas are summed into "area".
	/// </summary>
	private static void CollectWallInfo(UFWallsPlan wall, string sufix, ref Hashtable wallH, ref float wallsArea, ref float perimetr) {
		if(wall == null) return;
		if(wall._matsOfFurniture != null) {
			int partsCount = 0;
			foreach(var pair in wall._matsOfFurniture) {
				if(pair.Key.Contains(sufix)) {
					partsCount++;
				}
			}
			var wallMaterialList = new ArrayList();
			if(partsCount <= 1) {
				var wm = wall.GetMatWithId("wall3d_" + wall.id + sufix);
				if(wm != null && wm.lot != null && wm.lot.id != "default") {
					string wfilters = string.Empty;
					foreach(var fg in FiltersManager.GetLotFilters(wm.lot)) {
						if(fg.id != 5) continue;
						for (int i = 0; i < fg.filters.Count; i++) {
							if(wm.lot.filters.Contains(fg.filters[i].id)) {
								wfilters += fg.filters[i].name + " ";
							}
						}
					}
					var wrm = LotToEstimate(wm.lot, 0, CatalogType.MaterialWall.ToString(), wfilters);
					wallH.Add("material", wrm);

					// The copy keeps "material" free of the area key while the list item carries
					// it.
					var wrm2 = new Hashtable(wrm);
					wrm2.Add("area", wm.area);

					wallMaterialList.Add(wrm2);
				}
			}
			else { //multiple wall materials
				int counter = 0;
				float materialsArea = 0;
				foreach(var pair in wall._matsOfFurniture) {
					if(pair.Key.Contains(sufix)) {
						counter++;
						var wm = pair.Value;
						if(wm != null && wm.lot != null && wm.lot.id != "default") {
							string wfilters = string.Empty;
							foreach(var fg in FiltersManager.GetLotFilters(wm.lot)) {
								if(fg.id != 5) continue;
								for(int i = 0; i < fg.filters.Count; i++) {
									if(wm.lot.filters.Contains(fg.filters[i].id)) {
										wfilters += fg.filters[i].name + " ";
									}
								}
							}
							var wrm = LotToEstimate(wm.lot, counter, CatalogType.MaterialWall.ToString(), wfilters);
							wrm.Add("area", wm.area);
							wallMaterialList.Add(wrm);
							materialsArea += wm.area;
						}
					}
				}
				// In the multi-material case this sum becomes the wall's "area" and takes
				// precedence over AreaP1/AreaP2 below.
				wallH.Add("area", materialsArea);
			}

			// Tile patterns on this side add one Tile entry per pattern material found in the
			// catalog, with its count and matId when tilesCount has that matId.
			foreach (var _p in wall.GetPatternsParams()) {
				if (_p.Key.Contains(sufix)) {
					var _p2 = _p.Value;
					var _p2_materials = CUtility.TryGetArray(_p2, "materials");
					if (_p2_materials != null && _p2!=null && _p2.ContainsKey("tilesCount")) {
						var _p2_tilesCount = CUtility.TryGetHash(_p2, "tilesCount");
						for (int i = 0; i < _p2_materials.Count; i++) {
							var _p3 = new FSMaterial(_p2_materials[i] as Hashtable);
							if (_p3 != null) {
								var _l = CatalogObjectStatic.GetLotById(_p3.lotId);
								if (_l != null) {
									var _lm = LotToEstimate(_l, i, CatalogType.Tile.ToString(), string.Empty);
									if (_p2_tilesCount != null && _p2_tilesCount.Contains(_p3.matId)) {
										_lm.Add("count", _p2_tilesCount[_p3.matId]);
										_lm.Add("matId", _p3.matId);
									}
									wallMaterialList.Add(_lm);
								}
							}
						}
					}
				}
			}

			if(wallMaterialList.Count > 0) wallH.Add("materials", wallMaterialList);
		}
		//walls area
		float area = (sufix == "_p1" ? wall.AreaP1 : wall.AreaP2);
		if(!wallH.ContainsKey("area"))
			wallH.Add("area", area);
		wallsArea += area;
		//perimetr
	    perimetr += (sufix == "_p1" ? (wall.p3 - wall.p2).magnitude : (wall.p1 - wall.p4).magnitude);
	}
	/// <summary>
	/// Works like the multi-material branch of CollectWallInfo for any surfaced object. A null or
	/// empty suffix takes every material and pattern entry. Each matching entry is listed, but
	/// filter names are built only for lots other than "default". "area" is written whenever the
	/// material map exists, even when it is 0.
	/// </summary>
	public static void CollectSurfacedInfo(ModificableSurfacedObject mso, string sufix, ref Hashtable wallH)
    {
        if (mso == null)
            return;
        if (mso._matsOfFurniture!=null)
        {
            ArrayList materials = new ArrayList();

            int partsCount = 0;
            float materialsArea = 0;
            foreach (var pair in mso._matsOfFurniture)
            {
                if (string.IsNullOrEmpty(sufix) || pair.Key.Contains(sufix))
                {
                    partsCount++;
                    var wm = pair.Value;
                    string wfilters = string.Empty;
                    if (wm != null && wm.lot != null && wm.lot.id != "default")
                    {
                        foreach (var fg in FiltersManager.GetLotFilters(wm.lot))
                        {
                            if (fg.id != 5)
                                continue;
                            for (int i = 0; i < fg.filters.Count; i++)
                            {
                                if (wm.lot.filters.Contains(fg.filters[i].id))
                                {
                                    wfilters += fg.filters[i].name + " ";
                                }
                            }
                        }
                    }
                    var wrm = LotToEstimate(wm.lot, partsCount, CatalogType.MaterialWall.ToString(), wfilters);
                    wrm.Add("area", wm.area);
                    if (wm.lot != null)
                        wrm.Add("props", wm.lot.props);
                    materials.Add(wrm);

                    materialsArea += wm.area;
                }
            }
            foreach (var _p in mso.GetPatternsParams())
            {
                if (string.IsNullOrEmpty(sufix) || _p.Key.Contains(sufix))
                {
                    var _p2 = _p.Value;
                    var _p2_materials = CUtility.TryGetArray(_p2, "materials");
                    if (_p2_materials != null && _p2 != null && _p2.ContainsKey("tilesCount"))
                    {
                        var _p2_tilesCount = CUtility.TryGetHash(_p2, "tilesCount");
                        for (int i = 0; i < _p2_materials.Count; i++)
                        {
                            var _p3 = new FSMaterial(_p2_materials[i] as Hashtable);
                            if (_p3 != null)
                            {
                                var _l = CatalogObjectStatic.GetLotById(_p3.lotId);
                                // Tile entries are added even when the lot is not in the catalog.
                                // In that case they carry only id and group, plus any count and
                                // matId.
                                var _lm = LotToEstimate(_l, i, CatalogType.Tile.ToString(), string.Empty);
                                if (_p2_tilesCount != null && _p2_tilesCount.Contains(_p3.matId))
                                {
                                    _lm.Add("count", _p2_tilesCount[_p3.matId]);
                                    _lm.Add("matId", _p3.matId);
                                }
                                if (_l != null)
                                    _lm.Add("props", _l.props);
                                materials.Add(_lm);
                            }
                        }
                    }
                }
            }
            wallH.Add("area", materialsArea);
            if (materials.Count > 0) wallH.Add("materials", materials);
        }
    }
}
