/*
 * Supplies a default tiling pattern and builds a starting material list for a pattern's tiles.
 * DefaultPattern parses an embedded JSON description each time it is read, so every caller gets
 * its own FSPattern object. GetDefaultMaterialsForPattern walks a pattern's tiles and pairs each
 * tile's material id with gray color and the default lot properties from MaterialsManager.
 */
using System.Collections.Generic;
using UnityEngine;


public static class PatternManager
{
    /// <summary>
    /// Used as reference for defaultLot and as default empty loting
    /// </summary>
    public static FSPattern DefaultPattern
    {
        get
        {
            // The JSON is parsed anew on every read. It describes a single 0.2 by 0.2 square tile
            // with material id tile_1 and a joint width of 0.002.
            return new FSPattern(JSON.JsonDecodeH("{\"id\":1, \"angle\":0, \"horShift\":{\"returnETileShift\":false, \"ePoint\":{\"tileId\":1, \"anchorIndx\":2}, \"sPoint\":{\"tileId\":1, \"anchorIndx\":1}, \"addShift\":0, \"returnSTileShift\":false}, \"jointWidth\":0.002, \"tiles\":[{\"rotate\":0, \"constSize\":{\"tileId\":0, \"inverse\":false}, \"fixedRatio\":0, \"setupWidthBy\":{\"returnETileShift\":false, \"ePoint\":{\"tileId\":0, \"anchorIndx\":0}, \"sPoint\":{\"tileId\":0, \"anchorIndx\":0}, \"addShift\":0, \"returnSTileShift\":false}, \"widthLinkedTo\":{\"tileId\":0, \"anchorIndx\":0}, \"matId\":\"tile_1\", \"width\":0.2, \"points\":[{\"y\":0, \"x\":0}, {\"y\":1, \"x\":0}, {\"y\":1, \"x\":1}, {\"y\":0, \"x\":1}], \"id\":1, \"linkedTo\":{\"tileId\":0, \"anchorIndx\":0}, \"shift\":{\"y\":0, \"x\":0}, \"heightLinkedTo\":{\"tileId\":0, \"anchorIndx\":0}, \"height\":0.2, \"pivotId\":1}], \"vertShift\":{\"returnETileShift\":false, \"ePoint\":{\"tileId\":1, \"anchorIndx\":0}, \"sPoint\":{\"tileId\":1, \"anchorIndx\":1}, \"addShift\":0, \"returnSTileShift\":false}}"));
        }
    }

    /// <summary>
    /// Создает список материалов по умолчанию для паттерна 
    /// </summary>
    public static List<FSMaterial> GetDefaultMaterialsForPattern(FSPattern pattern)
    {
        // A null pattern or a null tile array yields null.
        if (pattern == null || pattern.tiles == null) return null;
        // The list stays null until the first non-null tile. An empty or all-null tile array
        // therefore also returns null rather than an empty list.
        List<FSMaterial> materials = null;

        for (int i = 0; i < pattern.tiles.Length; i++)
        {
            FSPattern.FSTile tile = pattern.tiles[i];
            if (tile == null) continue;

            if (materials == null) materials = new List<FSMaterial>();
            // Each non-null tile adds one entry in tile order, and repeated matIds are not merged.
            // For example, three tiles with the middle one null give two materials.
            materials.Add(new FSMaterial { matId = tile.matId, color = Color.gray, props = MaterialsManager.DefaultTypeLot.props });
        }

        return materials;
    }
}
