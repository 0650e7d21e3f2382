/*
 * Models a floor-tiling pattern whose tiles get their size and position from anchors on other
 * tiles. The file also holds plain data classes for points, polylines, polygonal chains and
 * project settings. Each class converts to and from Hashtable form, and most also convert to and
 * from the MainScene P types. FSPattern.Update visits the tiles in array order and runs each
 * tile's Update, which reads the cached anchors of the tiles it links to and then rebuilds its own
 * anchors. A tile that links to a later tile therefore sees that tile's anchors from the previous
 * Update, or zero before any Update has run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class FSPattern {

    /// <summary>
    /// Width and height of the bounding rectangle of every tile point, set by Update; the rectangle
    /// starts at the origin, so the origin is always inside it.
    /// </summary>
    public Vector2 Size { get; private set; }
    
    public int id;
    public FSTile[] tiles;
    public float jointWidth;
    public FSShift horShift;
    public FSShift vertShift;
    public float angle;
    public Vector2 shift;

    /// <summary>
    /// Vector between the two anchors named by horShift; it is zero whenever TryGetVector fails, so
    /// callers cannot tell a missing link from a real zero vector.
    /// </summary>
    public Vector2 HSVector { get { TryGetVector(horShift, out Vector2 res); return res; } }
    public Vector2 VSVector { get { TryGetVector(vertShift, out Vector2 res); return res; } }

    #region Save-Load

    public FSPattern() { }
    public FSPattern(System.Collections.Hashtable hash) { Deserialize(hash); }
    /// <summary>
    /// Shifts and tiles are written only when present, so Deserialize can use ContainsKey to leave
    /// them null; an empty tile array is omitted rather than stored as an empty list.
    /// </summary>
    public System.Collections.Hashtable Serialize()
    {
        var res = new System.Collections.Hashtable();
        res.Add("id", id);
        res.Add("jointWidth", jointWidth);
        res.Add("angle", angle);

        if (horShift != null)
            res.Add("horShift", horShift.Serialize());
        if (vertShift != null)
            res.Add("vertShift", vertShift.Serialize());

        if (tiles != null && tiles.Length > 0)
        {
            var harray = new System.Collections.ArrayList();
            for (int i = 0; i < tiles.Length; i++)
                harray.Add(tiles[i].Serialize());
            res.Add("tiles", harray);
        }

        return res;
    }


    /// <summary>
    /// Missing scalars fall back to 0, but missing shifts or tiles leave the current values in
    /// place, so loading into a used object can keep old parts; Size and the tile caches stay stale
    /// until Update runs.
    /// </summary>
    public void Deserialize(System.Collections.Hashtable hash)
    {
        id = CUtility.TryGetInt(hash, "id", 0);
        jointWidth = CUtility.TryGetFloat(hash, "jointWidth", 0);
        angle = CUtility.TryGetFloat(hash, "angle", 0);
        if (hash.ContainsKey("horShift"))
            horShift = new FSShift(CUtility.TryGetHash(hash, "horShift"));
        if (hash.ContainsKey("vertShift"))
            vertShift = new FSShift(CUtility.TryGetHash(hash, "vertShift"));
        var harray = CUtility.TryGetArray(hash, "tiles");
        if (harray != null)
        {
            tiles = new FSTile[harray.Count];
            for (int i = 0; i < harray.Count; i++)
                tiles[i] = new FSTile(harray[i] as System.Collections.Hashtable);
        }
    }

    #endregion
    #region SUB

    /// <summary>
    /// Describes a vector from anchor sPoint to anchor ePoint. A returnSTileShift or
    /// returnETileShift flag makes TryGetVector subtract that end tile's own shift first.
    /// </summary>
    [System.Serializable]
    public class FSShift
    {
        public FSLinkPoint sPoint;
        public bool returnSTileShift;
        public FSLinkPoint ePoint;
        public bool returnETileShift;
        public float addShift;

        #region Save-Load

        public FSShift() { }
        public FSShift(System.Collections.Hashtable hash) { Deserialize(hash); }
        public System.Collections.Hashtable Serialize()
        {
            var res = new System.Collections.Hashtable();
            // Each flag is written only together with its point, and on load a flag is read only
            // when its point is present.
            if (sPoint != null)
            {
                res.Add("sPoint", sPoint.Serialize());
                res.Add("returnSTileShift", returnSTileShift);                
            }
            if (ePoint != null)
            {
                res.Add("ePoint", ePoint.Serialize());
                res.Add("returnETileShift", returnETileShift);
            }            
            res.Add("addShift", addShift);
            return res;
        }


        public void Deserialize(System.Collections.Hashtable hash)
        {
            if (hash.ContainsKey("sPoint"))
            {
                sPoint = new FSLinkPoint(CUtility.TryGetHash(hash, "sPoint"));
                returnSTileShift = CUtility.TryGetBool(hash, "returnSTileShift", false);
            }
            if (hash.ContainsKey("ePoint"))
            {
                ePoint = new FSLinkPoint(CUtility.TryGetHash(hash, "ePoint"));
                returnETileShift = CUtility.TryGetBool(hash, "returnETileShift", false);
            }            
            addShift = CUtility.TryGetFloat(hash, "addShift", 0);
        }

        #endregion
    }

    /// <summary>
    /// Refers to anchor anchorIndx of the tile whose id is tileId; an unknown tile makes the
    /// lookups fail, and an out-of-range index yields a zero anchor.
    /// </summary>
    [System.Serializable]
    public class FSLinkPoint
    {
        public int tileId;
        public int anchorIndx;

        #region Save-Load

        public FSLinkPoint() { }
        public FSLinkPoint(System.Collections.Hashtable hash) { Deserialize(hash); }
        public System.Collections.Hashtable Serialize()
        {
            var res = new System.Collections.Hashtable();
            res.Add("tileId", tileId);
            res.Add("anchorIndx", anchorIndx);
            return res;
        }

        public void Deserialize(System.Collections.Hashtable hash)
        {
            tileId = CUtility.TryGetInt(hash, "tileId", 0);
            anchorIndx = CUtility.TryGetInt(hash, "anchorIndx", 0);
        }
        #endregion
    }

    /// <summary>
    /// Makes a tile copy another tile's current size through TryGetSize; inverse swaps width and
    /// height, so a 2 x 1 source gives a 1 x 2 tile.
    /// </summary>
    [System.Serializable]
    public class FSConstraitSize
    {        
        public int tileId;        
        public bool inverse;        

        #region Save-Load

        public FSConstraitSize() { }
        public FSConstraitSize(System.Collections.Hashtable hash) { Deserialize(hash); }
        public System.Collections.Hashtable Serialize()
        {
            var res = new System.Collections.Hashtable();
            res.Add("tileId", tileId);
            res.Add("inverse", inverse);
            return res;
        }

        public void Deserialize(System.Collections.Hashtable hash)
        {
            tileId = CUtility.TryGetInt(hash, "tileId", 0);
            inverse = CUtility.TryGetBool(hash, "inverse", false);
        }
        #endregion
    }

    /// <summary>
    /// One polygonal tile. points are in unit coordinates, scaled by width and height, placed by
    /// linking to another tile's anchor, then rotated. Update must run before Points, GetAnchor or
    /// localPosition give current values.
    /// </summary>
    [System.Serializable]
    public class FSTile
    {
        public int id;
        /// <summary>
        /// Index of the vertex used as the tile's origin; -1 or any index outside points makes
        /// GetCenter return zero, so the unit-square centre lands on localPosition.
        /// </summary>
        public int pivotId = -1;
        public float width;
        public float height;
        public string matId = "tile_1";
        /// <summary>
        /// When positive, height is set to width times this ratio after all link-based sizing;
        /// width 2 with ratio 0.5 gives height 1. It is ignored when constSize resolves.
        /// </summary>
        public float fixedRatio;
        public Vector2[] points;
        public FSLinkPoint linkedTo;        
        public FSLinkPoint heightLinkedTo;
        public FSLinkPoint widthLinkedTo;
        public FSShift setupWidthBy;
        public FSConstraitSize constSize;
        /// <summary>
        /// Added to the linked anchor position to give localPosition; TryGetVector can subtract it
        /// again.
        /// </summary>
        public Vector2 shift;
        /// <summary>
        /// Rotation about localPosition, applied before the pattern angle in Points.
        /// </summary>
        public float rotate;
        public bool isInRect = true;

        //cache
        public Vector2 localPosition { get; private set; }
        /// <summary>
        /// Copies of the pattern's angle and joint width taken during Update and read later by
        /// Points and CalculateAnchors.
        /// </summary>
        float patternAngle, jointWidth;        

        #region Save-Load

        public FSTile() { }
        public FSTile(System.Collections.Hashtable hash) { Deserialize(hash); }
        /// <summary>
        /// points must be non-null here, since its Length is read without a check; each optional
        /// link is written only when set.
        /// </summary>
        public System.Collections.Hashtable Serialize()
        {
            var res = new System.Collections.Hashtable();

            res.Add("id", id);
            res.Add("pivotId", pivotId);
            res.Add("width", width);
            res.Add("height", height);
            res.Add("fixedRatio", fixedRatio);
            res.Add("matId", matId);

            var harray = new System.Collections.ArrayList();
            for (int i = 0; i < points.Length; i++)
                harray.Add(FUtilities.CreateHVector2(points[i]));
            res.Add("points", harray);

            if (linkedTo != null)
            {
                res.Add("linkedTo", linkedTo.Serialize());
            }
            if (heightLinkedTo != null)
            {
                res.Add("heightLinkedTo", heightLinkedTo.Serialize());
            }
            if (widthLinkedTo != null)
            {
                res.Add("widthLinkedTo", widthLinkedTo.Serialize());
            }
            if (setupWidthBy != null)
                res.Add("setupWidthBy", setupWidthBy.Serialize());

            if (constSize != null)
                res.Add("constSize", constSize.Serialize());

            res.Add("shift", FUtilities.CreateHVector2(shift));
            res.Add("rotate", rotate);

            return res;
        }


        /// <summary>
        /// A missing pivotId reads as -1 and a missing matId as "tile_1", matching the field
        /// initialisers; if "points" is absent, the current points array is kept.
        /// </summary>
        public void Deserialize(System.Collections.Hashtable hash)
        {
            id = CUtility.TryGetInt(hash, "id", 0);
            pivotId = CUtility.TryGetInt(hash, "pivotId", -1);
            width = CUtility.TryGetFloat(hash, "width", 0);
            height = CUtility.TryGetFloat(hash, "height", 0);
            fixedRatio = CUtility.TryGetFloat(hash, "fixedRatio", 0);
            matId = CUtility.TryGetString(hash, "matId", "tile_1");

            var harray = CUtility.TryGetArray(hash, "points");
            if (harray != null)
            {
                points = new Vector2[harray.Count];
                for (int i = 0; i < harray.Count; i++)
                    points[i] = FUtilities.CreateV2(harray[i] as System.Collections.Hashtable);
            }

            if (hash.ContainsKey("linkedTo"))
            {
                linkedTo = new FSLinkPoint(CUtility.TryGetHash(hash, "linkedTo"));
            }

            if (hash.ContainsKey("heightLinkedTo"))
            {
                heightLinkedTo = new FSLinkPoint(CUtility.TryGetHash(hash, "heightLinkedTo"));
            }

            if (hash.ContainsKey("widthLinkedTo"))
            {
                widthLinkedTo = new FSLinkPoint(CUtility.TryGetHash(hash, "widthLinkedTo"));
            }

            if (hash.ContainsKey("setupWidthBy"))
                setupWidthBy = new FSShift(CUtility.TryGetHash(hash, "setupWidthBy"));

            if (hash.ContainsKey("constSize"))
                constSize = new FSConstraitSize(CUtility.TryGetHash(hash, "constSize"));


            shift = FUtilities.CreateV2(CUtility.TryGetHash(hash, "shift"));
            rotate = CUtility.TryGetFloat(hash, "rotate", 0);
        }

        #endregion

        #region CACHE

        /// <summary>
        /// Anchors are the tile's transformed vertices, each pushed off both adjacent edge lines by
        /// half the joint width. Polygons with two or fewer points keep their previous anchors,
        /// which are null on a fresh tile, so GetAnchor then returns zero.
        /// </summary>
        void CalculateAnchors()
        {
            if (points.Length > 2)
            {
                var pps = Points;
                anchors = new Vector2[pps.Length];
                var j = jointWidth * 0.5f;
                for (int i = 0; i < pps.Length; i++)
                {
                    anchors[i] = GetShiftedPoint(i, pps, j);
                }
            }
        }
        /// <summary>
        /// Finds the neighbours of vertex i by passing i-1 and i+1 with the array length through
        /// TriangulatorD.GetCircleIndex, then offsets vertex i by a.
        /// </summary>
        Vector2 GetShiftedPoint(int i, Vector2[] pps, float a)
        {
            var p1 = pps[TriangulatorD.GetCircleIndex(i - 1, pps.Length)];
            var p2 = pps[i];
            var p3 = pps[TriangulatorD.GetCircleIndex(i + 1, pps.Length)];
            return GetShiftedPoint(p1, p2, p3, a);
        }
        /// <summary>
        /// nr1 and nr2 are the unit left-hand normals of edges p1-&gt;p2 and p2-&gt;p3. The result
        /// lies at distance a from the lines of both edges, on the side those normals point to.
        /// </summary>
        Vector2 GetShiftedPoint(Vector2 p1, Vector2 p2, Vector2 p3, float a)
        {
            var dir1 = p2 - p1;
            var dir2 = p3 - p2;
            var nr1 = new Vector2(-dir1.y, dir1.x).normalized;
            var nr2 = new Vector2(-dir2.y, dir2.x).normalized;
            var dot = Vector2.Dot(nr1, nr2);
            Vector2 res;
            // For parallel or opposite edges the bisector cannot be used, because for opposite
            // normals nr1+nr2 is the zero vector, so the point is moved along nr1 only.
            if (dot == 1)
            {
                res = p2 + nr1 * a;
            }
            else if (dot == -1)
            {
                res = p2 + nr1 * a;
            }
            else
            {

                var normal = (nr1 + nr2).normalized;
                var ang = Vector2.Angle(nr1, nr2);
                // Near 180 degrees the bisector distance a/cos(ang/2) grows without bound, so
                // angles above 179 fall back to moving along nr1.
                if (ang > 179)
                    res = p2 + nr1 * a;
                else
                {
                    ang *= Mathf.Deg2Rad;

                    // The expression reduces to a / cos(ang/2), the bisector distance that keeps
                    // both edges offset by a. For a square corner (ang 90) with a = 0.5: 0.3536 +
                    // 0.3536 = 0.707.
                    var val = Mathf.Cos(ang * 0.5f) * a + Mathf.Sin(ang * 0.5f) * a / Mathf.Tan((Mathf.PI - ang) * 0.5f);

                    res = p2 + normal * val;
                }

            }
            return res;
        }
        /// <summary>
        /// Maps pivotId 0 to (1,1), 1 to (1,-1), 2 to (-1,-1) and 3 to (-1,1); every other value
        /// gives (1,1).
        /// </summary>
        public Vector2 Sign() { return new Vector2(pivotId == 2 || pivotId == 3 ? -1 : 1, pivotId == 1 || pivotId == 2 ? -1 : 1); }
        /// <summary>
        /// Pivot vertex in size-scaled local coordinates, offset by half the joint width as the
        /// anchors are; Points subtracts it so this offset pivot sits exactly at localPosition.
        /// </summary>
        Vector2 GetCenter()
        {
            if (pivotId < 0 || pivotId >= points.Length) return Vector3.zero;

            var p1 = ToLocal(points[TriangulatorD.GetCircleIndex(pivotId - 1, points.Length)]);
            var p2 = ToLocal(points[pivotId]);
            var p3 = ToLocal(points[TriangulatorD.GetCircleIndex(pivotId + 1, points.Length)]);
            return GetShiftedPoint(p1, p2, p3, jointWidth * 0.5f);
        }

        /// <summary>
        /// Maps unit coordinates to size-scaled ones centred on (0.5, 0.5); with width 2 and height
        /// 1, point (1,1) becomes (1, 0.5) and (0,0) becomes (-1, -0.5).
        /// </summary>
        Vector2 ToLocal(Vector2 p)
        {
            return new Vector2((p.x - 0.5f) * width, (p.y - 0.5f) * height);
        }


        /// <summary>
        /// Sizing runs first and placement afterwards. The link distances below are measured from
        /// localPosition as left by the previous Update, since it is only reassigned near the end.
        /// </summary>
        public void Update(FSPattern p)
        {

            patternAngle = p.angle;

            // A resolvable constSize overrides all link-based sizing and fixedRatio.
            if (p.TryGetSize(constSize, out Vector2 s))
            {
                width = s.x;
                height = s.y;
            }
            else
            {
                var sign = Sign();
                if (heightLinkedTo != null && heightLinkedTo.tileId != id)
                {
                    var t = p.GetTile(heightLinkedTo.tileId);
                    if (t != null)
                    {
                        // d is a magnitude and never negative, so Mathf.Sign(d) is 1 and the
                        // result is sign.y * (d - jointWidth). With pivotId 1, d = 3 and joint
                        // 0.1, height = -2.9, and the negative height flips the tile about its
                        // pivot.
                        var dist = t.GetAnchor(heightLinkedTo.anchorIndx) - localPosition;
                        var d = dist.magnitude;
                        height = sign.y * d - p.jointWidth * Mathf.Sign(d) * Sign().y;
                    }
                }
                if (widthLinkedTo != null && widthLinkedTo.tileId != id)
                {
                    var t = p.GetTile(widthLinkedTo.tileId);
                    if (t != null)
                    {
                        var dist = t.GetAnchor(widthLinkedTo.anchorIndx) - localPosition;
                        var d = dist.magnitude;
                        width = sign.x * d - p.jointWidth * Mathf.Sign(d) * Sign().x;
                    }
                }
                // Runs after widthLinkedTo and overrides its width. Only sign.x multiplies the
                // joint term here, so |v| = 4 with joint 0.2 gives width 3.8 for sign.x = 1 and
                // 4.2 for sign.x = -1.
                if (setupWidthBy != null && setupWidthBy.sPoint != null && 
                    setupWidthBy.ePoint != null && setupWidthBy.sPoint.tileId != id &&    
                    setupWidthBy.ePoint.tileId != id && p.TryGetVector(setupWidthBy, out Vector2 v))
                {
                    width = v.magnitude - p.jointWidth * Sign().x;
                }
                if (fixedRatio > 0)
                {
                    height = width * fixedRatio;
                }
            }
            // The linked anchor, or the origin when there is no usable link, plus the tile's own
            // shift.
            localPosition = p.TileLocalPosition(this) + shift;

            // The joint width is copied only now; nothing between here and the start of Update
            // reads it, and CalculateAnchors below needs the current value.
            jointWidth = p.jointWidth;
            CalculateAnchors();

        }
        /// <summary>
        /// Builds a new array on each call, so callers in loops should keep the result.
        /// </summary>
        public Vector2[] Points
        {
            get
            {
                Vector2[] res = new Vector2[points.Length];
                var center = GetCenter();
                for (int i = 0; i < points.Length; i++)
                {
                    // Each vertex is scaled, moved so the offset pivot lands on localPosition,
                    // rotated by rotate, then by the pattern angle. Both rotations turn about
                    // localPosition, so the pattern angle turns each tile about its own position,
                    // not about the pattern origin.
                    res[i] = CUtility.Rotate(CUtility.Rotate(ToLocal(points[i]) - center + localPosition, localPosition, rotate), localPosition, patternAngle);
                }
                return res;
            }
        }

        /// <summary>
        /// Only scales the unit coordinates: there is no centring, pivot, position or rotation, so
        /// (1,1) becomes (width, height).
        /// </summary>
        public Vector2[] LocalPoints
        {
            get
            {
                Vector2[] res = new Vector2[points.Length];
                for (int i = 0; i < points.Length; i++)
                    res[i] = new Vector2(points[i].x * width, points[i].y * height);
                return res;
            }
        }

        /// <summary>
        /// Filled by CalculateAnchors; it stays null until an Update runs on a tile with more than
        /// two points.
        /// </summary>
        Vector2[] anchors;
        /// <summary>
        /// Counts points, not the anchors array, so it can be non-zero while GetAnchor still
        /// returns zero.
        /// </summary>
        public int anchorsCount { get { return points.Length; } }
        public Vector2 GetAnchor(int idx)
        {
            return (anchors == null || idx < 0 || idx >= anchors.Length) ? Vector2.zero : anchors[idx];
        }

        #endregion
    }

    #endregion

    /// <summary>
    /// Returns end anchor minus start anchor. Subtracting a tile's shift gives its anchor as if
    /// that tile were unshifted: anchors (1,0) and (4,0) with a start-tile shift of (0.5,0) and
    /// returnSTileShift set give (3.5,0).
    /// </summary>
    public bool TryGetVector(FSShift fsShift, out Vector2 res)
    {
        if (fsShift == null || fsShift.sPoint == null || fsShift.ePoint == null)
        {
            res = Vector2.zero;
            return false;
        }
        var tile1 = GetTile(fsShift.sPoint.tileId);
        var tile2 = GetTile(fsShift.ePoint.tileId);
        if (tile1 == null || tile2 == null)
        {
            res = Vector2.zero;
            return false;
        }
        // The anchors are cached values, so the result reflects each tile as of its latest Update.
        var a1 = tile1.GetAnchor(fsShift.sPoint.anchorIndx) - (fsShift.returnSTileShift ? tile1.shift : Vector2.zero);
        var a2 = tile2.GetAnchor(fsShift.ePoint.anchorIndx) - (fsShift.returnETileShift ? tile2.shift : Vector2.zero);
        res = a2 - a1;
        return true;
    }

    /// <summary>
    /// An absent link or a link to itself places the tile at the origin; a link to an unknown tile
    /// also falls back to the origin.
    /// </summary>
    private Vector2 TileLocalPosition(FSTile tile)
    {
        if (tile.linkedTo == null || tile.linkedTo.tileId == tile.id)
            return Vector2.zero;

        if (GetLinkPos(tile.linkedTo, out Vector2 r1))
            return r1;
        else
            return Vector2.zero;
    }


    /// <summary>
    /// Linear search that returns the first match, so a later tile with a duplicate id is never
    /// found; tiles must be non-null.
    /// </summary>
    FSTile GetTile(int tileId)
    {
        for (int i = 0; i < tiles.Length; i++)
            if (tiles[i].id == tileId)
                return tiles[i];
        return null;
    }

    bool GetLinkPos(FSLinkPoint linkPoint, out Vector2 res)
    {
        if (linkPoint == null)
        {
            res = Vector2.zero;
            return false;
        }

        var it = GetTile(linkPoint.tileId);
        if (it == null)
        {
            res = Vector2.zero;
            return false;
        }

        res = it.GetAnchor(linkPoint.anchorIndx);
        return true;
    }
    
    /// <summary>
    /// Tiles are updated in array order, and each tile's points are folded into the bounds right
    /// after its own Update. Size keeps its old value when tiles is null.
    /// </summary>
    public void Update()
    {
        // Starting from an empty rect at the origin means bounds never exclude it: points spanning
        // x from 1 to 3 give a width of 3, not 2.
        Rect s = new Rect(0, 0, 0, 0);
        if (tiles != null)
        {
            for (int i = 0; i < tiles.Length; i++)
            {
                tiles[i].Update(this);
                var ps = tiles[i].Points;
                for (int j = 0; j < ps.Length; j++)
                {
                    s.xMin = Mathf.Min(s.xMin, ps[j].x);
                    s.xMax = Mathf.Max(s.xMax, ps[j].x);
                    s.yMin = Mathf.Min(s.yMin, ps[j].y);
                    s.yMax = Mathf.Max(s.yMax, ps[j].y);
                }
            }
            Size = s.size;
        }
    }

    /// <summary>
    /// Reads the referenced tile's current width and height, which come from this pass or the
    /// previous one depending on where that tile sits in the array.
    /// </summary>
    public bool TryGetSize(FSConstraitSize constrait, out Vector2 res)
    {
        if (constrait != null)
        {
            var t = GetTile(constrait.tileId);
            if (t != null)
            {
                if (constrait.inverse)
                    res = new Vector2(t.height, t.width);
                else
                    res = new Vector2(t.width, t.height);
                return true;
            }
        }
        res = Vector2.zero;
        return false;
    }

    /// <summary>
    /// Matches matId with an exact string comparison and updates every matching tile at once. That
    /// tile's Update may overwrite the given size again if constSize, links or fixedRatio apply.
    /// Size and the other tiles are not refreshed here.
    /// </summary>
    public void SetTileSizeByAlias(string alias, Vector2 size)
    {
        if (tiles == null) return;
        for (int i = 0; i < tiles.Length; i++)
        {
            if (tiles[i].matId.Equals(alias))
            {
                tiles[i].height = size.y;
                tiles[i].width = size.x;
                tiles[i].Update(this);
            }
        }
    }
}

/// <summary>
/// A positioned point carried between Unity vectors, MainScene.PPoint and Hashtable form; size is
/// not carried by any of these conversions.
/// </summary>
[System.Serializable]
public class FSPoint
{

    public Vector3 Position = Vector3.zero;
    public float size;
    public float height;
    public int id;

    /// <summary>
    /// height goes through the ToInt extension here and comes back through ToFloat in the PPoint
    /// constructor.
    /// </summary>
    public MainScene.PPoint CreatePPoint()
    {
        return new MainScene.PPoint() { id = id, pos = Position.CreatePVector3(), height = height.ToInt() };
    }

    #region Save-Load
    public FSPoint() { }
    public FSPoint(MainScene.PPoint _p)
    {
        Position = _p.pos.CreateV3();
        id = _p.id;
        height = _p.height.ToFloat();
    }
    #endregion

    /// <summary>
    /// The keys written here are the ones the Hashtable constructor below reads back.
    /// </summary>
    public System.Collections.Hashtable CreateHPoint()
    {
        return new System.Collections.Hashtable() { { "id", id }, { "pos", Position.CreateHVector3() }, { "height", height } };
    }
    public FSPoint(System.Collections.Hashtable _p)
    {
        Position = CUtility.TryGetHash(_p, "pos").CreateV3();
        id = CUtility.TryGetInt(_p, "id", 0);
        height = CUtility.TryGetFloat(_p, "height", 0f);
    }
}

/// <summary>
/// Line data for a chain of points, with colour, width, end types and sort order, in Hashtable and
/// MainScene.PPolygonalChain form.
/// </summary>
[System.Serializable]
public class FSPolygonalChain
{

    public List<FSPolyLinePoint> points;
    public int id;
    public string options;
    public Color lineColor;
    public int p1Type;
    public int p2Type;
    public int lineType;
    public int sortIndex;
    public float lineWidth;

    public FSPolygonalChain() { }
    /// <summary>
    /// Missing keys default to zero, except for white lineColor, lineWidth 2 and an empty options
    /// string.
    /// </summary>
    public FSPolygonalChain(System.Collections.Hashtable h)
    {
        id = CUtility.TryGetInt(h, "id", 0);
        lineColor = CUtility.TryGetColor(h, "lineColor", Color.white);
        lineType = CUtility.TryGetInt(h, "lineType", 0);
        p1Type = CUtility.TryGetInt(h, "p1Type", 0);
        p2Type = CUtility.TryGetInt(h, "p2Type", 0);
        sortIndex = CUtility.TryGetInt(h, "sortIndex", 0);
        lineWidth = CUtility.TryGetFloat(h, "lineWidth", 2);
        options = CUtility.TryGetString(h, "options", "");

        // points is created only when the array key exists, and entries that are not Hashtables
        // are skipped, so the list can be shorter than the stored array.
        var pArray = CUtility.TryGetArray(h, "points");
        if (pArray != null)
        {
            points = new List<FSPolyLinePoint>();
            for (int i = 0; i < pArray.Count; i++)
            {
                var ps = pArray[i] as System.Collections.Hashtable;
                if (ps != null)
                    points.Add(new FSPolyLinePoint(ps));
            }
        }
    }

    public FSPolygonalChain(MainScene.PPolygonalChain h)
    {
        id = h.id;
        lineColor = h.lineColor.CreateUColor();
        lineType = h.lineType;
        p1Type = h.p1Type;
        p2Type = h.p2Type;
        sortIndex = h.sortIndex;
        lineWidth = h.lineWidth.ToFloat();
        options = h.options;

        if (h.points != null)
        {
            points = new List<FSPolyLinePoint>();
            for (int i = 0; i < h.points.Count; i++)
                points.Add(new FSPolyLinePoint(h.points[i]));
        }
    }




    #region To Hash
    public System.Collections.Hashtable CreateHPolygonalChain()
    {
        System.Collections.Hashtable res = new System.Collections.Hashtable();
        res.Add("id", id);
        res.Add("p1Type", p1Type);
        res.Add("p2Type", p2Type);
        res.Add("sortIndex", sortIndex);
        res.Add("lineType", lineType);
        res.Add("lineColor", lineColor.CreateHColor());
        res.Add("lineWidth", lineWidth);
        res.Add("options", options);

        // points must be non-null here and in CreatePPolygonalChain, since both loop over
        // points.Count without a check.
        System.Collections.ArrayList points_ar = new System.Collections.ArrayList();
        for (int i = 0; i < points.Count; i++)
        {
            points_ar.Add(points[i].GetHPolyLinePoint());
        }
        res.Add("points", points_ar);
        return res;
    }
    #endregion



    public MainScene.PPolygonalChain CreatePPolygonalChain()
    {
        MainScene.PPolygonalChain r = new MainScene.PPolygonalChain();
        r.id = id;
        r.p1Type = p1Type;
        r.p2Type = p2Type;
        r.sortIndex = sortIndex;
        r.lineType = lineType;
        // lineWidth goes through the ToInt extension, and the PPolygonalChain constructor reads it
        // back with ToFloat.
        r.lineWidth = lineWidth.ToInt();
        r.lineColor = lineColor.CreatePColor();
        r.options = options;

        r.points = new List<MainScene.PPolyLinePoint>();
        for (int i = 0; i < points.Count; i++)
        {
            r.points.Add(points[i].GetPPolyLinePoint());
        }

        return r;
    }


}

/// <summary>
/// A polyline with plan and 2D flags, converted between Hashtable and MainScene.PPolyLine form;
/// points stays null when the source has none.
/// </summary>
[System.Serializable]
public class FSPolyLine
{
    public List<FSPolyLinePoint> points;
    public int id;
    public string options;
    public bool includeToPlan = true;
    public bool is2D = true;

    public FSPolyLine() { }

    public FSPolyLine(MainScene.PPolyLine _p,
                       ref List<System.String> usedMatLots)
    {
        id = _p.id;
        options = _p.options;
        includeToPlan = _p.includeToPlan;
        is2D = _p.is2D;
        if (_p.points != null)
        {
            points = new List<FSPolyLinePoint>();
            for (int i = 0; i < _p.points.Count; i++)
            {
                points.Add(new FSPolyLinePoint(_p.points[i]));
            }
        }    
    }

    public FSPolyLine(System.Collections.Hashtable h,
        ref List<System.String> usedMatLots)
    {
        id = CUtility.TryGetInt(h, "id", 0);
        includeToPlan = CUtility.TryGetBool(h, "includeToPlan", true);
        is2D = CUtility.TryGetBool(h, "is2D", true);
        options = CUtility.TryGetString(h, "options", "");

        var pArray = CUtility.TryGetArray(h, "points");
        if (pArray != null)
        {
            points = new List<FSPolyLinePoint>();
            for (int i = 0; i < pArray.Count; i++)
            {
                var ps = pArray[i] as System.Collections.Hashtable;
                if (ps != null)
                    points.Add(new FSPolyLinePoint(ps));
            }
        }
    }

    #region To Hash

    public MainScene.PPolyLine GetPPolyLine()
    {
        var h = new MainScene.PPolyLine();
        h.id = id;
        h.options = options;
        h.includeToPlan = includeToPlan;
        h.is2D = is2D;

        // With null points the PPolyLine keeps whatever its own points default is.
        if (points != null)
        {
            h.points = new List<MainScene.PPolyLinePoint>();
            for (int i = 0; i < points.Count; i++)
            {
                h.points.Add(new MainScene.PPolyLinePoint()
                {
                    linkedObjectId = points[i].linkedObjectId,
                    pos = points[i].pos.CreatePVector3(),
                    localPos = points[i].localPos.CreatePVector3(),
                    normal = points[i].normal.CreatePVector3()
                });
            }
        }

        return h;
    }


    public System.Collections.Hashtable GetHPolyLine()
    {
        System.Collections.Hashtable h = new System.Collections.Hashtable();
        h.Add("id", id);
        h.Add("includeToPlan", includeToPlan);
        h.Add("is2D", is2D);
        h.Add("options", options);

        // The "points" key is written only for a non-null list, and the Hashtable constructor then
        // leaves points null, so null survives a round trip.
        if (points != null)
        {
            ArrayList points_ar = new ArrayList();
            for (int i = 0; i < points.Count; i++)
            {
                System.Collections.Hashtable points_h = new System.Collections.Hashtable();
                points_h.Add("pos", points[i].pos.CreateHVector3());
                points_h.Add("localPos", points[i].localPos.CreateHVector3());
                points_h.Add("normal", points[i].normal.CreateHVector3());
                points_h.Add("linkedObjectId", points[i].linkedObjectId);
                points_ar.Add(points_h);
            }
            h.Add("points", points_ar);
        }
        return h;
    }

    #endregion
}

/// <summary>
/// One polyline vertex with world position, local position and normal, plus an optional link to a
/// scene object by id, where -1 means no link.
/// </summary>
[System.Serializable]
public class FSPolyLinePoint
{

    public Vector3 pos, localPos, normal;
    
    /// <summary>
    /// Excluded from serialisation, and no constructor or CloneFrom copies it, so every copy starts
    /// without this reference.
    /// </summary>
    [System.NonSerialized]
    public POPObject linkedPobj;
    public int linkedObjectId = -1;

    public FSPolyLinePoint() { }
    public FSPolyLinePoint(FSPolyLinePoint _p)
    {
        pos = _p.pos;
        localPos = _p.localPos;
        normal = _p.normal;
        linkedObjectId = _p.linkedObjectId;
    }

    public FSPolyLinePoint(System.Collections.Hashtable _data)
    {
        // Position and local position are clamped with ClampVector to -1000..1000 on each axis
        // when read from a Hashtable; the normal is read as is.
        pos = CUtility.TryGetVector3(_data, "pos", Vector3.zero).ClampVector(-1000 * Vector3.one, 1000 * Vector3.one);
        normal = CUtility.TryGetVector3(_data, "normal", Vector3.zero);
        localPos = CUtility.TryGetVector3(_data, "localPos", Vector3.zero).ClampVector(-1000 * Vector3.one, 1000 * Vector3.one);
        linkedObjectId = CUtility.TryGetInt(_data, "linkedObjectId", -1);

    }
    public FSPolyLinePoint(MainScene.PPolyLinePoint _p)
    {
        pos = _p.pos.CreateV3();
        localPos = _p.localPos.CreateV3();
        normal = _p.normal.CreateV3();
        linkedObjectId = _p.linkedObjectId;
    }

    /// <summary>
    /// Cloning goes through the Hashtable form, so the clone's positions are clamped, unlike copies
    /// made by the copy constructor or CloneFrom.
    /// </summary>
    public FSPolyLinePoint Clone()
    {
        var h = GetHPolyLinePoint();
        return new FSPolyLinePoint(h);
    }

    /// <summary>
    /// A null source is ignored and leaves this point unchanged.
    /// </summary>
    public void CloneFrom(FSPolyLinePoint _p)
    {
        if (_p == null) return;
        pos = _p.pos;
        localPos = _p.localPos;
        normal = _p.normal;
        linkedObjectId = _p.linkedObjectId;
    }

    public MainScene.PPolyLinePoint GetPPolyLinePoint()
    {
        return new MainScene.PPolyLinePoint()
        {
            linkedObjectId = this.linkedObjectId,
            pos = this.pos.CreatePVector3(),
            localPos = this.localPos.CreatePVector3(),
            normal = this.normal.CreatePVector3()
        };
    }

    public System.Collections.Hashtable GetHPolyLinePoint()
    {
        return new System.Collections.Hashtable()
        {
            { "pos", this.pos.CreateHVector3() },
            { "localPos", this.localPos.CreateHVector3() },
            { "normal", this.normal.CreateHVector3() },
            { "linkedObjectId", this.linkedObjectId },
        };
    }
}

/// <summary>
/// Per-project preferences in Hashtable and MainScene.PProjectSettings form; ssao is not carried by
/// any of these conversions.
/// </summary>
[System.Serializable]
public class FSProjectSettings
{
    public string projectName = string.Empty;
    public bool ssao = false;
    public bool autoSave = true;    
    public bool snaps = true;
    public float asTimeInterval = 60;
    public bool showHints = true;
    public bool showSubstrate = true;    
    public long lastSaveTime;

    #region Lod-Save
    public FSProjectSettings() { }
    public FSProjectSettings(MainScene.PProjectSettings _p) {
        if (_p == null) return;
        projectName = _p.projName;
        autoSave = _p.autosave;
        snaps = _p.snaps;
        asTimeInterval = _p.asTimeInterval.IntToFloat();
        showHints = _p.showHints;
        showSubstrate = _p.showSubstrate;
        lastSaveTime = _p.lastSaveTime;
    }

    public MainScene.PProjectSettings GetPProjSet()
    {
        return new MainScene.PProjectSettings()
        {
            projName = this.projectName,
            autosave = this.autoSave,
            snaps = this.snaps,
            asTimeInterval = this.asTimeInterval.FloatToInt(),
            showHints = this.showHints,
            showSubstrate = this.showSubstrate,
            lastSaveTime = this.lastSaveTime,
        };
    }

    /// <summary>
    /// A null table leaves the field initialisers in place. Missing keys use defaults that differ
    /// from those initialisers: autosave false instead of true, showHints and showSubstrate false
    /// instead of true, and asTimeInterval 0 instead of 60.
    /// </summary>
    public FSProjectSettings(System.Collections.Hashtable _p)
    {
        if(_p == null) return;
        projectName = CUtility.TryGetString(_p, "projName", "");
        // The keys projName and autosave differ from the field names; GetHProjSet writes the same
        // keys.
        autoSave = CUtility.TryGetBool(_p, "autosave", false);
        snaps = CUtility.TryGetBool(_p, "snaps", true);
        asTimeInterval = CUtility.TryGetFloat(_p, "asTimeInterval", 0f);
        showHints = CUtility.TryGetBool(_p, "showHints", false);
        showSubstrate = CUtility.TryGetBool(_p, "showSubstrate", false);
        lastSaveTime = CUtility.TryGetLong(_p, "lastSaveTime", 0L);
    }

    public System.Collections.Hashtable GetHProjSet()
    {
        return new System.Collections.Hashtable()
        {
            { "projName", projectName },
            { "autosave", autoSave },
            { "snaps", snaps },
            { "asTimeInterval", asTimeInterval },
            { "showHints", showHints },
            { "showSubstrate", showSubstrate },
            { "lastSaveTime", lastSaveTime },
        };
    }

    #endregion
}
