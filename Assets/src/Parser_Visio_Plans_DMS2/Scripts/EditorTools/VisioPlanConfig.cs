/*
 * Holds a serializable floor-plan description (walls, windows, doors, rooms, furniture and labels
 * plus global flags) and draws it with Unity Gizmos in the horizontal XZ plane. Plan coordinates
 * (x, y) map to world (x, 0, y) plus a caller-supplied shift. DrawPlan is the entry point. It
 * draws walls first, then windows, doors, furniture and rooms. The constructors of Wall, Window,
 * Door and Room all take ids from one static counter in Wall, so those ids are unique across all
 * four types within a run.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class VisioPlanConfig
{
    public bool globalFlipX;
    public bool globalFlipY;

    public bool buildWallsUnderDoors;

    public float height;
    public List<Room> rooms;
    public List<Wall> walls;
    public List<Window> windows;
    public List<Door> doors;
    public List<Furniture> furnitures;
    public List<Label> labels;
    public BuildPlanMode buildMode;

    

    [Serializable]
    public class Wall
    {
        /// <summary>
        /// DrawVWall gives its own colours only to Interior, Exterior and Balcony. Every other type
        /// is drawn white.
        /// </summary>
        public enum TypeWall
        {
            None = 0,
            Exterior,
            Interior,
            Balcony,
            Porch,
            Perila3,
            Perila4,
        }

        /// <summary>
        /// Filled only by UpdateWallPoints from the endpoints current at that call. Later edits to
        /// xs..ye do not reach them until it is called again.
        /// </summary>
        public VisioPlanConfig.WallPoint sPoint;
        public VisioPlanConfig.WallPoint ePoint;

        /// <summary>
        /// Plan-space endpoints. The y values become world z when drawn.
        /// </summary>
        public float xs;
        public float ys;
        public float xe;
        public float ye;

        public float lenInPx;
        /// <summary>
        /// Passed to DrawWall as its sign, which picks which side of the centreline the outline
        /// covers. See DrawWall for worked values.
        /// </summary>
        public float shiftSign;

        public float width = 0.1f;
        public float height = 2.8f;
        public float length = 1f;
        public bool addMaxShift = true;

        public float radius = 0f;
        public bool curved;

        /// <summary>
        /// Overwritten in the constructor with a number from AllocateID.
        /// </summary>
        public string id = string.Empty;
        public TypeWall type = TypeWall.Interior;

        public bool markForDebug;

        public bool select;

        /// <summary>
        /// Shared by every Wall, Window, Door and Room constructor. The first id handed out is 1,
        /// because AllocateID increments before returning.
        /// </summary>
        static int allocateID = 0;
        public Wall () {
            id = AllocateID.ToString ();

        }


        /// <summary>
        /// Two walls are equal when their endpoints match under EqualsAp in either direction, so
        /// A→B equals B→A. Width, type and id are ignored.
        /// </summary>
        public override bool Equals (object obj) {


            Vector2 st1 = new Vector2 (xs, ys);
            Vector2 en1 = new Vector2 (xe, ye);

            if (!(obj is Wall)) {
                return false;
            }
            Vector2 st2 = new Vector2 ((obj as Wall).xs, (obj as Wall).ys);
            Vector2 en2 = new Vector2 ((obj as Wall).xe, (obj as Wall).ye); 
            if (
                (st1.EqualsAp (st2) && en1.EqualsAp (en2)) ||
                (st1.EqualsAp (en2) && en1.EqualsAp (st2)) ||
                (en1.EqualsAp (en2) && st1.EqualsAp (st2))
            ) {
                return true;
            }
            return false;
        }

        public override int GetHashCode () {
            return base.GetHashCode ();
        }

        /// <summary>
        /// The copy gets a fresh id from the constructor. lenInPx, radius, sPoint, ePoint,
        /// markForDebug and select keep their defaults rather than the source values.
        /// </summary>
        public Wall Clone () {
            return new Wall () {
                addMaxShift = this.addMaxShift, curved = this.curved, height = this.height, width = this.width, length = this.length, type = this.type, shiftSign = this.shiftSign, xe = this.xe, ye = this.ye, xs = this.xs, ys = this.ys
            };
        }

        /// <summary>
        /// Recomputes length from the endpoints. For example, (0,0) to (3,4) gives 5. Until this is
        /// called, length keeps its previous value (default 1).
        /// </summary>
        public void UpdateLength () {

            length = Mathf.Sqrt ((xe - xs) * (xe - xs) + (ye - ys) * (ye - ys));
        }

        /// <summary>
        /// Creates each WallPoint only when it is missing and otherwise reuses it. Anyone holding
        /// the existing objects sees the new positions.
        /// </summary>
        public void UpdateWallPoints () {
            if (sPoint == null) {
                sPoint = new WallPoint ();
            }

            sPoint.pos = ps;
            if(ePoint==null) {
                ePoint = new WallPoint();
            }

            ePoint.pos = pe;
        }


        public Vector2 ps {
            get {
                return new Vector2 (xs, ys);
            }
            set {
                xs = value.x;
                ys = value.y;
            }

        }

        public Vector2 pe {
            get {
                return new Vector2 (xe, ye);
            }
            set {
                xe = value.x;
                ye = value.y;
            }

        }

        /// <summary>
        /// For a zero-length wall Unity's normalized yields the zero vector, so normal is zero too.
        /// </summary>
        public Vector2 dir {
            get {
                return (pe - ps).normalized;
            }
        }

        /// <summary>
        /// Rotates dir a quarter turn clockwise: dir (1,0) gives (0,-1), and dir (0,1) gives (1,0).
        /// </summary>
        public Vector2 normal {
            get {
                return new Vector2 (dir.y, -dir.x);
            }
        }

        /// <summary>
        /// Every read consumes one id, so reading it just to inspect the value skips a number.
        /// </summary>
        public static int AllocateID {
            get {
                return (allocateID = allocateID + 1);
            }
        }


    }

    [Serializable]
    public class Window
    {
        public string id = string.Empty;
        public string nameU = string.Empty;
        public float posx;
        public float posy;
        public float overfloor = 1.2f;
        public float width = 1f;
        public float height = 1f;

        public Window () {
            // Shares the Wall counter, so a Window never reuses a Wall's id.
            id = Wall.AllocateID.ToString ();
        }

    }

    [Serializable]
    public class Door
    {
        public string id = string.Empty;
        public string nameU = string.Empty;
        public float overfloor;
        public float posx;
        public float posy;
        public bool flipX; 
        public bool flipY;
        public float width = 1f;
        public float height = 1f;
        public bool calculateMaxWidth = true;
        public bool openToPoint;

        public Door () {
            id = Wall.AllocateID.ToString ();
        }
    }

    [Serializable]
    public class Room
    {
     
        /// <summary>
        /// Polygon vertices in plan space. DrawRoom reads points.Count without a null check, so
        /// every room in rooms needs this list set before drawing.
        /// </summary>
        public List<Vector2> points;
        public string id = string.Empty;
        public string name = string.Empty;
        public string type = string.Empty;
        public float area;
        public float height = 1f;

        public Room () {
            // Shares the Wall counter like Window and Door.
            id = Wall.AllocateID.ToString ();
        }
    }

    [Serializable]
    public class Furniture
    {
        public enum TypeFurniture
        {
            None = 0,
            Bath,
            Sink,
            WC,
            Cooker,
            Shower,
            Colona,
            Stair,
            WC1,
            Bath1,
            StairU ,
            StairS,
            Roof,
            Stair1
        }

        public string id = string.Empty;
        public string caption = string.Empty;
        public float overfloor;
        public float posx;
        public float posy;
        public float angle;
        public bool flipX;
        public bool flipY;
        public bool cahngeForward;
        public bool moveToNearestWall = true;
        public bool ignoreRotation;
        public bool ignoreSize = true;
        public TypeFurniture type;
       
        public float width = 1f;
        public float depth = 1f;


    }

    [Serializable]
    public class Label
    {
        public string id = string.Empty;
        public string text = string.Empty;
        public float posx;
        public float posy;
        public bool isCommon;

    }

    public enum BuildPlanMode
    {
        FromVisio,
        FromRevit
    }
    public class WallPoint
    {
        public Vector2 pos;
    }
    /// <summary>
    /// Only furnitures, labels, doors and windows start as empty lists. rooms and walls stay null
    /// until assigned; DrawPlan skips null lists and draws nothing at all while walls is null.
    /// </summary>
    public VisioPlanConfig () {
        furnitures = new List<Furniture> ();
        labels = new List<Label> ();
        doors = new List<Door> ();
        windows = new List<Window> ();
    }


    public void DrawPlan (Vector3 shift) {
        if (walls == null) {
            return;
        }
        foreach (var w in walls) {
            DrawVWall (w, shift);   
        }
        if (windows != null) {
            foreach (var w in windows) {
                DrawWindow (w, shift);
            }
        }
        if (doors != null) {
            foreach (var w in doors) {
                DrawDoor (w, shift);
            }
        }

        if (furnitures != null) {
            foreach (var w in furnitures) {
                DrawFurniture (w, shift);
            }
        }
        if(rooms!=null) {
            foreach(var r in rooms) {
                // Room outlines are raised 0.2 units above the other plan lines.
                DrawRoom(r, shift + Vector3.up * 0.2f);
            }
        }
    }


    void DrawRoom (Room room, Vector3 shift) {
        Gizmos.color = Color.cyan;
        
        for(int i=0;i<room.points.Count;i++) {
            Vector3 p1 = new Vector3(room.points[i].x, 0f, room.points[i].y) + shift;
            Vector3 p2 = new Vector3(room.points[TriangulatorD.GetCircleIndex(i + 1, room.points.Count)].x, 0f, room.points[TriangulatorD.GetCircleIndex(i + 1, room.points.Count)].y) + shift;

            Gizmos.DrawLine(p1, p2);
        }
    }

    void DrawVWall (Wall w, Vector3 shift) {
        Color color = Color.white;
        // Colour priority is select, then markForDebug, then type. A selected debug-marked wall
        // shows the selection colour.
        if (w.select) {
            color = ColorHelper.RGBFromHex("7693BBFF");
        }  else  if(w.markForDebug){
            color = Color.magenta;
        }
        else if (w.type == Wall.TypeWall.Interior) {
            color = Color.green;
        } else if (w.type == Wall.TypeWall.Exterior) {
            color = Color.white;
        } else if(w.type==Wall.TypeWall.Balcony) {
            color = Color.yellow;
        }
        

            Vector3 p1 = new Vector3 (w.xs, 0, w.ys) + shift;
        Vector3 p2 = new Vector3 (w.xe, 0, w.ye) + shift;

        DrawWall (p1, p2, w.width, color, w.shiftSign);

    }

    void DrawWindow (Window win, Vector3 shift) {

        Gizmos.color = Color.blue;
        Gizmos.DrawWireCube (new Vector3 (win.posx, 0, win.posy) + shift, Vector3.one * 0.1f);

    }

    void DrawDoor (Door door, Vector3 shift) {

        Gizmos.color = Color.red;
        Gizmos.DrawWireCube (new Vector3 (door.posx, 0, door.posy) + shift, Vector3.one * 0.1f);

    }

    void DrawFurniture (Furniture fur, Vector3 shift) {
        // angle is in radians, since it feeds Mathf.Cos and Mathf.Sin. flipX adds π, turning the
        // rectangle half a turn, which moves DrawRect's end tick to the other end.
        DrawORRect (fur.posx + shift.x, fur.posy + shift.z, fur.angle + (fur.flipX == true ? Mathf.PI : 0), fur.width, fur.depth, Color.white);
    }

    void DrawORRect (float posx, float posy, float angle, float width, float depth, Color col) {

        // p1 and p2 are the ends of a segment of length width, centred on the position and running
        // along angle. For example, pos (1,1), angle 0 and width 2 give p1 (2,0,1) and p2 (0,0,1).
        Vector3 p1 = new Vector3 (posx + (width * 0.5f) * Mathf.Cos (angle), 0, posy + (width * 0.5f) * Mathf.Sin (angle));
        Vector3 p2 = new Vector3 (posx + (-width * 0.5f) * Mathf.Cos (angle), 0, posy + (-width * 0.5f) * Mathf.Sin (angle));

        DrawRect (p1, p2, depth, col);
    }
    /// <summary>
    /// Draws a box of thickness width centred on segment p1–p2. A 0.3-unit tick from p1 points away
    /// from p2 to mark that end.
    /// </summary>
    void DrawRect (Vector3 p1, Vector3 p2, float width, Color col) {

        Vector3 d = (p2 - p1).normalized;

        // Horizontal perpendicular to the segment: d (1,0,0) gives Cross with up = (0,0,1).
        Vector3 n = Vector3.Cross (d, Vector3.up);

        Gizmos.color = col;
        Gizmos.DrawLine (p1 + (n * width * 0.50f), p2 + (n * width * 0.50f));
        Gizmos.DrawLine (p1 - (n * width * 0.50f), p2 - (n * width * 0.50f));

        Gizmos.DrawLine (p1 - (n * width * 0.50f), p1 + (n * width * 0.50f));
        Gizmos.DrawLine (p2 - (n * width * 0.50f), p2 + (n * width * 0.50f));

        Gizmos.DrawLine (p1, p1 - (d * 0.3f));


    }

    /// <summary>
    /// The outline always spans one full width between offsets m and n. With sign 1, m is 0, so the
    /// wall runs from the centreline to one side. With sign 0, n is 0, so it runs to the other
    /// side. With 0.5 it is centred. A red cube marks p1 and a blue sphere marks p2.
    /// </summary>
    void DrawWall (Vector3 p1, Vector3 p2, float width, Color col, float sign) {

        Vector3 d = (p1 - p2).normalized;

        Vector3 n = sign * Vector3.Cross (d, Vector3.up);
        // m differs from n by exactly one perpendicular, which keeps the drawn thickness equal to
        // width for any sign.
        Vector3 m = (sign - 1f) * Vector3.Cross (d, Vector3.up);

        Gizmos.color = col;
        Gizmos.DrawLine (p1 + m * width, p2 + m * width);
        Gizmos.DrawLine (p1 + (n * width), p2 + (n * width));

        Gizmos.DrawLine (p1 + (n * width), p1 + m * width);
        Gizmos.DrawLine (p2 + (n * width), p2 + m * width);
        Gizmos.color = new Color (1, 0, 0, 0.7f);
        Gizmos.DrawWireCube (p1, Vector3.one * 0.05f);

        Gizmos.color = new Color (0, 0, 1, 0.7f);
        Gizmos.DrawWireSphere (p2, 0.05f);

    }


}
