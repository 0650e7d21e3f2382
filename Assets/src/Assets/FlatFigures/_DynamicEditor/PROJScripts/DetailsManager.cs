/*
 * Builds a JSON specification of a flat's contents. For every floor it walks furniture, then room
 * surfaces and plinths, then wall surfaces, doors and windows, and turns each into a
 * DetailElement. Each element carries a Hash128 key built from its lot id, plus the rounded size
 * for pieces. Before adding an element, the shared list is searched for that key; a match only has
 * its amount increased, so equal items merge into one line counted in pieces, square metres or
 * linear metres. The catalog object passed in supplies the filter group used to fill type and
 * typeId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public static class DetailsManager {
    /// <summary>
    /// Null fields are dropped from the output, so a null size, matColor or lotId leaves no key in
    /// the JSON.
    /// </summary>
    private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
    {
        NullValueHandling = NullValueHandling.Ignore
    };

    [Serializable]
    private class DetailInfo {
        /// <summary>
        /// Serialized as the top-level "lots" array.
        /// </summary>
        public List<DetailElement> lots;
    }

    [Serializable]
    private class DetailElement {
        public string id;
        public string caption;
        public string lotId;
        public string lotPreview;
        public string matColor;
        public DetailElementSize size;
        public string article;
        public string unit;
        /// <summary>
        /// Nullable and incremented in place when a duplicate hash is found: pieces add 1, surfaces
        /// add area and plinths add length.
        /// </summary>
        public float? amount;
        public string type;
        public string typeId;

        /// <summary>
        /// Merge key compared by GetElementByHash; no other member of this class reads it.
        /// </summary>
        [NonSerialized]
        public string hash;
    }

    [Serializable]
    private class DetailElementSize {
        public float? x;
        public float? y;
        public float? z;
    }

    /// <summary>
    /// Returns null when the flat or its floor list is null, and an empty flat gives an empty
    /// "lots" array. One list is shared by all floors, so merging by hash also spans floors.
    /// </summary>
    public static string CalculateForFlat(Flat flat, CatalogObject co) {
        if (flat == null || flat.floors == null) return null;

        var list = new List<DetailElement>();

        foreach (var floor in flat.floors) {
            CollectFurnitures(floor.furnitures, ref list, co);
            CollectRooms(floor.rooms, ref list, co);
            CollectWalls(floor.walls, ref list, co);
        }

        var info = new DetailInfo {
            lots = list
        };

        return JsonConvert.SerializeObject(info, settings);
    }

    /// <summary>
    /// Pieces outside a group, or in a group whose b_splitInSpec option is true, are listed one by
    /// one. A group with that option false is listed once as a whole, so three chairs in group 5
    /// with splitting off give one entry for the group, not three.
    /// </summary>
    private static void CollectFurnitures(List<FurnitureControl> furnitures, ref List<DetailElement> list, CatalogObject co) {
        if (furnitures == null) return;

        // Ids of groups already emitted, so later members of the same group are skipped.
        var processedLotedGroups = new List<int>();

        foreach (var furn in furnitures) {
            if (!InLotedGroup(furn, out var group)) {
                AddPOPObjectToList(furn, list, co);
                continue;
            }

            if (processedLotedGroups.Contains(group.id)) {
                continue;
            }

            AddPOPObjectToList(group, list, co);
            processedLotedGroups.Add(group.id);
        }
    }

    private static void CollectWalls(List<UFWallsPlan> walls, ref List<DetailElement> list, CatalogObject co) {
        if (walls == null) return;

        foreach (var wall in walls) {
            foreach(var mat in wall._matsOfFurniture) {
                var surfId = mat.Key;
                var mmc = mat.Value;
                // Surface keys starting with "p1" belong to the room on the wall's first side; any
                // other key is taken as the second side.
                var myRoom = surfId.StartsWith("p1") ? wall.roomForPart1 : wall.roomForPart2;
                AddMaterialToList(mmc, surfId, wall, myRoom, list, co);

                // A tiled pattern on this surface adds its tile materials as extra entries beside
                // the surface material itself.
                if (wall.HasOption("s_Pattern_" + surfId)) {
                    CollectPattern(wall.GetOptionH("s_Pattern_" + surfId), list, co);
                }
            }

            foreach (var door in wall.Doors) {
                AddPOPObjectToList(door, list, co);
            }

            foreach (var window in wall.Windows) {
                AddPOPObjectToList(window, list, co);
            }
        }
    }

    private static void CollectRooms(List<Room> rooms, ref List<DetailElement> list, CatalogObject co) {
        if (rooms == null) return;

        foreach (var room in rooms) {
            foreach(var mat in room._matsOfFurniture) {
                var surfId = mat.Key;
                var mmc = mat.Value;
                // Plinth surfaces are skipped here because plinths are counted by length below,
                // not by area.
                if (surfId.Contains("plinth")) continue;

                AddMaterialToList(mmc, surfId, room, room, list, co);

                if (room.HasOption("s_Pattern_" + surfId)) {
                    CollectPattern(room.GetOptionH("s_Pattern_" + surfId), list, co);
                }
            }

            // Only the floor plinth length is recomputed when it is zero; the ceiling plinth
            // length is used as stored.
            if (room.plinthLength.Approximately(0)) { //если ещё не считали
                room.CountPlinthLength2D();
            }

            if (room.plinthLot != null) {
                string sufix = "plinth_";
                AddPlinthToList(room.plinthLot, sufix, room.plinthLength, room, list, co);
            }

            if (room.plinthCeilLot != null) {
                string sufix = "ceilplinth_";
                AddPlinthToList(room.plinthCeilLot, sufix, room.plinthCeilLength, room, list, co);
            }
        }
    }

    /// <summary>
    /// Each entry in "materials" becomes an FSMaterial whose area is read from "tilesArea" under
    /// its matId; without a tilesArea table nothing is added.
    /// </summary>
    private static void CollectPattern(Hashtable _ht, List<DetailElement> list, CatalogObject co) {
        if (_ht == null) return;
        var matsArr = CUtility.TryGetArray(_ht, "materials");
        if (matsArr != null) {
            var tilesArea = CUtility.TryGetHash(_ht, "tilesArea");
            if (tilesArea == null) return;

            foreach (var matObj in matsArr) {
                var fsMat = new FSMaterial((Hashtable)matObj);
                var area = CUtility.TryGetFloat(tilesArea, fsMat.matId);
                AddMaterialToList(fsMat, area, list, co);
            }
        }
    }

    /// <summary>
    /// Returns true only when the piece has a group and that group's b_splitInSpec option is false;
    /// a missing option counts as true, so the piece is listed on its own.
    /// </summary>
    private static bool InLotedGroup(POPObject furn, out GroupControl group) {
        group = furn.myGroup;
        if (group == null) return false;
        return !group.GetOption("b_splitInSpec", true);
    }

    private static void AddPlinthToList(Lot lot, string sufix, float len, Room room, List<DetailElement> list, CatalogObject co) {
        // The prefix keeps floor and ceiling plinths of the same lot apart: lot 12 gives keys from
        // "plinth_12" and "ceilplinth_12", each summed across rooms. The element id takes the
        // first room's id.
        var id = sufix + lot.id;
        var hash = GetHash(id, null, null, null);

        var exist = GetElementByHash(hash, list);
        if (exist != null) {
            exist.amount += len;
            return;
        }

        DetailElement element = ToElement(lot, len, sufix + room.id, hash, co, "unit_lin_m");
        element.size = null;
        list.Add(element);
    }

    private static void AddPOPObjectToList(POPObject furn, List<DetailElement> list, CatalogObject co) {
        var hash = GetHash(furn);
        var exist = GetElementByHash(hash, list);
        if (exist != null) {
            exist.amount += 1;
            return;
        }

        // New pieces start with amount 1 in ToElement, so a second equal piece brings it to 2.
        DetailElement element = ToElement(furn, co);
        list.Add(element);
    }

    private static void AddMaterialToList(MatModContainer mmc, string surfId, POPObject pobj, Room room, List<DetailElement> list, CatalogObject co) {
        // Materials merge by lot id, or by colour caption when the colour was changed, with no
        // size, so the same finish on many surfaces sums into one area.
        var hash = GetHash(mmc);
        var exist = GetElementByHash(hash, list);
        if (exist != null) {
            exist.amount += mmc.area;
            return;
        }

        DetailElement element = ToElement(mmc, surfId, hash, pobj, room, co);
        element.size = null;
        list.Add(element);
    }

    private static void AddMaterialToList(FSMaterial fsMat, float area, List<DetailElement> list, CatalogObject co) {
        string surfId = fsMat.lotId;
        // Keyed on the lot id alone, the same key a plain surface material of that lot gets, so
        // tile area and surface area of one lot add together.
        var hash = GetHash(surfId, null, null, null);

        var exist = GetElementByHash(hash, list);
        if (exist != null) {
            exist.amount += area;
            return;
        }
        var lot = co.GetLotById(fsMat.lotId);
        DetailElement element = ToElement(lot, area, surfId, hash, co, "unit_sqr_m");
        // With no catalog lot for the tile, the caption falls back to the long colour name, then
        // to the translated colour word plus its hex code.
        if (string.IsNullOrEmpty(element.caption) && lot == null) {
            element.caption = ColorTablesManager.GetColorNameLong(fsMat.color);
            if(string.IsNullOrEmpty(element.caption)) 
                element.caption = LanguageManager.GetTranslateWord("126_color") + ", #" + ColorHelper.HexFromRGB(fsMat.color);
        }

        element.size = null;
        list.Add(element);
    }

    /// <summary>
    /// Linear scan returning the first element with an equal hash, or null.
    /// </summary>
    private static DetailElement GetElementByHash(string hash, List<DetailElement> list) {
        foreach(var el in list) {
            if (el.hash.Equals(hash)) return el;
        }
        return null;
    }

    /// <summary>
    /// Builds an element from a catalog lot that may be null. A lot id that is empty or "default"
    /// is written as null, and an empty article becomes null so it is omitted from the JSON. The
    /// callers in this class replace the size with null afterwards.
    /// </summary>
    private static DetailElement ToElement(Lot myLot, float amount, string id, string hash, CatalogObject co, string unit) {
        var fil = FiltersManager.GetLotFilters(myLot, co.SuperTypeGroupId);
        return new DetailElement {
            id = id,
            caption = myLot?.caption,
            lotId = string.IsNullOrEmpty(myLot?.id) || myLot.id.Equals("default") ? null : myLot.id,
            lotPreview = myLot?.preview,
            size = new DetailElementSize {
                x = myLot?.size.x,
                y = myLot?.size.y,
                z = myLot?.size.z
            },
            article = string.IsNullOrEmpty(myLot?.article) ? null : myLot?.article,
            unit = unit,
            amount = amount,
            type = fil?.name,
            typeId = fil?.id,
            hash = hash
        };
    }

    /// <summary>
    /// Covers one furniture piece, door, window or group: unit "unit_pcs", amount 1, size taken
    /// from the object rather than the lot, and the caption with the fabricator name in parentheses
    /// when known.
    /// </summary>
    private static DetailElement ToElement(POPObject pobj, CatalogObject co) {
        var myRoom = pobj.myRoom;

        var lot = pobj.lot;
        var fil = FiltersManager.GetLotFilters(lot, co.SuperTypeGroupId);
        return new DetailElement {
            id = pobj.id.ToString(),
            caption = AddBrandName(lot?.caption, lot),
            lotId = lot?.id,
            lotPreview = lot?.preview,
            size = new DetailElementSize {
                x = pobj.Size.x,
                y = pobj.Size.y,
                z = pobj.Size.z
            },
            article = string.IsNullOrEmpty(lot?.article) ? null : lot?.article,
            unit = "unit_pcs",
            amount = 1,
            type = fil?.name,
            typeId = fil?.id,
            hash = GetHash(pobj)
        };
    }

    /// <summary>
    /// The id joins object id, surface key and integer lot id, so object 42, surface "p1" and lot
    /// "17" give "42_p1_17"; with no lot the last part is empty. The type is the translated surface
    /// kind when one applies, else the filter name.
    /// </summary>
    private static DetailElement ToElement(MatModContainer mmc, string surfId, string hash, POPObject pobj, Room myRoom, CatalogObject co) {
        var lot = mmc.lot;
        var fil = co != null ? FiltersManager.GetLotFilters(lot, co.SuperTypeGroupId) : null;
        var matTypeStr = GetMaterialTypeBySurface(surfId, pobj);
        return new DetailElement {
            id = $"{pobj?.id}_{surfId}_{(lot != null ? CUtility.ToInt(lot.id, 0) : (int?)null)}",
            caption = AddBrandName(GetLotMaterialCaption(lot, mmc.mod?.color), lot),
            lotId = string.IsNullOrEmpty(lot?.id) || lot.id.Equals("default") ? null : lot.id,
            lotPreview = lot?.preview,
            matColor = GetLotMaterialColor(lot, mmc.mod?.color),
            size = new DetailElementSize {
                x = mmc.Size.x,
                y = mmc.Size.y,
                z = null
            },
            article = string.IsNullOrEmpty(lot?.article) ? null : lot?.article,
            unit = "unit_sqr_m",
            amount = mmc.area,
            type = string.IsNullOrEmpty(matTypeStr) ? fil?.name : matTypeStr,
            typeId = fil?.id,
            hash = hash
        };
    }

    /// <summary>
    /// Room surfaces give the floor or ceiling type when the key contains "floor" or "ceil", and
    /// any wall surface gives the wall type; all other cases return null.
    /// </summary>
    private static string GetMaterialTypeBySurface(string surfId, POPObject pobj) {
        if (pobj as Room != null) {
            if (surfId.Contains("floor")) return LanguageManager.GetTranslateWord("mat.type.floor");
            else if (surfId.Contains("ceil")) return LanguageManager.GetTranslateWord("mat.type.ceil");
        }
        else if (pobj as UFWallsPlan != null) {
            return LanguageManager.GetTranslateWord("mat.type.wall");
        }
        return null;
    }

    /// <summary>
    /// Starts from the long colour name, and the lot caption wins when LotNotNullAndColorNotChanged
    /// holds. If the result is still empty and a colour exists, it becomes the translated colour
    /// word plus "#" and its hex.
    /// </summary>
    private static string GetLotMaterialCaption(Lot lot, Color? col) {
        var customCap = ColorTablesManager.GetColorNameLong(col);
        if (LotNotNullAndColorNotChanged(lot, col)) customCap = lot.caption;
            if (string.IsNullOrEmpty(customCap) && col.HasValue)
            customCap = $"{LanguageManager.GetTranslateWord("126_color")}, #{ColorHelper.HexFromRGB(col.Value)}";
        return customCap;
    }

    private static bool LotNotNullAndColorNotChanged(Lot lot, Color? col) {
        // True for a non-"default" lot whose look is unchanged: it has a plan image, or no
        // override colour, or an override approximately equal to the lot colour.
        return lot != null && !lot.id.Equals("default") && (!string.IsNullOrEmpty(lot.planImageURL) || !col.HasValue || col.Value.EqualsAp(lot.color));
    }

    private static string GetLotMaterialColor(Lot lot, Color? col) {
        // Uses the override colour first, then the lot colour, then white.
        return ColorHelper.HexFromRGB(col ?? lot?.color ?? Color.white);
    }

    private static string AddBrandName(string _caption, Lot lot) {
        if (lot == null || lot.fabricator == null) 
            return _caption;
        return _caption + " (" + lot.fabricator.name + ")";
    }

    /// <summary>
    /// A null piece gives a null key. Sizes pass through RoundFloatD(2), so pieces whose sizes
    /// agree after rounding share a key.
    /// </summary>
    private static string GetHash(POPObject furn) {
        if (furn == null) {
            return null;
        }

        return GetHash(
            furn.lot?.id,
            furn.Size.x.RoundFloatD(2),
            furn.Size.y.RoundFloatD(2),
            furn.Size.z.RoundFloatD(2)
        );
    }

    private static string GetHash(MatModContainer mmc) {
        if (mmc == null) {
            return null;
        }

        return GetHash(LotNotNullAndColorNotChanged(mmc.lot, mmc.mod?.color) ? mmc.lot.id : GetLotMaterialCaption(mmc.lot, mmc.mod?.color), null, null, null);
    }

    /// <summary>
    /// Null size parts are skipped, so a key from a lot id alone differs from one with sizes
    /// appended. Hash128.ToString returns a hex string.
    /// </summary>
    private static string GetHash(string lotId, float? x, float? y, float? z) {
        var hash = new Hash128();

        hash.Append(lotId);

        if (x != null)
            hash.Append(x.Value);

        if (y != null)
            hash.Append(y.Value);

        if (z != null)
            hash.Append(z.Value);

        return hash.ToString();
    }
}
