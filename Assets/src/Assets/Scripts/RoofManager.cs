/*
 * Provides an in-game IMGUI editor for a roof wireframe made of numbered points, lines that join
 * two points by typed id, and sections that hold a free-text list of lines. RoofManager keeps one
 * RoofDescriptor, which the user can create or load from a .roofConf file. Its parts are edited
 * through text fields and saved back in a pipe-separated text format that ExportRoof writes and
 * CreateRoof reads. Each line keeps both its typed point ids and resolved RPoint references, and
 * only the references are drawn through GLDrawer. A static counter hands out ids to new points and
 * lines and is raised past every id read from a file.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.IO;

/// <summary>
/// Container for one roof; the editor creates all three lists up front, while FindPoint and
/// FoundAllLines also return early on a null list.
/// </summary>
public class RoofDescriptor
{
    public List<RSection> sections;
    public List<RLine> lines;
    public List<RPoint> points;

    /// <summary>
    /// Linear search that compares each point's id, as decimal text, with _id, so "7" finds id 7
    /// but "07" or " 7" finds nothing; returns null when nothing matches or the list is null.
    /// </summary>
    public RPoint FindPoint(string _id)
    {
        if (points == null) return null;

        for (int i = 0; i < points.Count; i++)
        {
            if (points[i].id.ToString() == _id)
                return points[i];
        }
        return null;
    }
    /// <summary>
    /// Re-resolves every line's p1 and p2 from its typed ids and sets a reference to null where no
    /// point matches. It has to run after all points are in the list, which is why CreateRoof calls
    /// it only once the whole text is parsed.
    /// </summary>
    public void FoundAllLines()
    {
        if (lines == null) return;

        for (int i = 0; i < lines.Count; i++)
        {
            lines[i].p1 = FindPoint(lines[i].p1_s);
            lines[i].p2 = FindPoint(lines[i].p2_s);

        }
    }
}

public class RPoint
{
    /// <summary>
    /// Text shown in the editor's coordinate fields; p holds the numeric position that is drawn and
    /// saved, and the two are brought in step only when an edit parses.
    /// </summary>
    public RLine.sVector3 sp;
    public Vector3 p;
    public int id;
}

public class RLine
{
    /// <summary>
    /// Resolved endpoints used for drawing; p1_s and p2_s are the point ids as typed and saved, and
    /// a reference is null while its id matches no point.
    /// </summary>
    public RPoint p1;
    public RPoint p2;
    public string p1_s = "";
    public string p2_s = "";
    public string props = string.Empty;

    public int id;

    public struct sVector3
    {
        public string x;
        public string y;
        public string z;
    }
    /// <summary>
    /// Formats each component with the current culture's default float formatting, which the
    /// coordinate text fields then show.
    /// </summary>
    public static sVector3 CreateSVector(Vector3 _v)
    {
        return new sVector3() { x = _v.x.ToString(), y = _v.y.ToString(), z = _v.z.ToString() };
    }
}
public class RSection
{
    public int id;
    public List<int> lines = new List<int>();
    /// <summary>
    /// Text typed in the section's Lines field; this is what CreateRoof loads and ExportRoof saves
    /// for a section.
    /// </summary>
    public string lines_s = string.Empty;
}

public class RoofManager : MonoBehaviour
{
    private RoofDescriptor roof;
    private Vector2 scroll;
    private float temp_float;
    private string[] fileList;
    /// <summary>
    /// Static, so the counter is shared by all RoofManager instances and is not reset when another
    /// roof is created or loaded.
    /// </summary>
    private static int _idNum;

    public static int AllocateId
    {
        // Pre-increments, so from a fresh counter of 0 the first id handed out is 1.
        get { return ++_idNum; }
        // Only raises the counter: after loading ids 3 and 7 it holds 7 and the next allocation
        // yields 8, while assigning a smaller id leaves it unchanged.
        set { _idNum = Mathf.Max(_idNum, value); }
    }

    private bool saving = false;
    private string temp_string = string.Empty;
    private string fileName = "new_roof";
    private bool showLines;
    private bool showPoints;
    private bool showSections;
    private int selectedLine = -1;

    /// <summary>
    /// Folder for .roofConf files under the project data folder; it is set in Start, so loading and
    /// saving depend on Start having run.
    /// </summary>
    private string path = "";
    void Start()
    {
        path = Application.dataPath + "/Files/RoofConfs/";
    }

    /// <summary>
    /// Immediate-mode GUI, so the whole panel is rebuilt on every GUI event and a button returns
    /// true only on the event in which it was clicked.
    /// </summary>
    void OnGUI()
    {
        GUILayout.BeginVertical("Roof editor", GUI.skin.box, GUILayout.Width(400), GUILayout.MaxHeight(Screen.width) );
        GUILayout.Space(20);
        if (roof == null)
        {
            if (GUILayout.Button("Create roof"))
            {
                roof = new RoofDescriptor();
                roof.sections = new List<RSection>();
                roof.lines = new List<RLine>();
                roof.points = new List<RPoint>();
            }
            if (GUILayout.Button("Load Roof"))
            {
                // Lists only .roofConf files in path; each then gets its own button below that
                // loads it on click.
                fileList = Directory.GetFiles(path, "*.roofConf");
            }
            if (fileList != null)
            {
                for (int i = 0; i < fileList.Length; i++)
                {
                    if (GUILayout.Button(fileList[i]))
                    {
                        LoadRoof(fileList[i]);
                    }
                }
            }

        }
        else
        {
            // Saving takes two clicks: the first Save reveals a file name field, and the second
            // writes the file and hides the field again.
            if (!saving)
            {
                if (GUILayout.Button("Save"))
                {
                    saving = true;
                }
            }
            else
            {
                GUILayout.BeginHorizontal();
                fileName = GUILayout.TextField(fileName);
                if (GUILayout.Button("Save"))
                {
                    SaveRoofLocal(fileName);
                    saving = false;
                }
                GUILayout.EndHorizontal();
            }
            scroll = GUILayout.BeginScrollView(scroll);

            showPoints = GUILayout.Toggle(showPoints, "Show points");
            if (showPoints)
            {
                for (int i = 0; i < roof.points.Count; i++)
                {
                    GUILayout.BeginVertical(GUI.skin.box);
                    RPoint p = roof.points[i];
                    GUILayout.BeginHorizontal();
                    GUILayout.Label("Point " + p.id.ToString());
                    if (GUILayout.Button("delete"))
                    {
                        // The loop stops right after the removal so it never reads shifted indices
                        // in the same pass; the open row is closed first to keep the layout groups
                        // paired.
                        roof.points.RemoveAt(i);
                        GUILayout.EndHorizontal();
                        break;
                    }
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                    // temp_string holds the text from before this event's edit, so the position
                    // changes only when the text changed and FUtilities.FloatTryParse reports
                    // success; otherwise the text stays as typed and p keeps its last parsed
                    // value.
                    temp_string = p.sp.x;
                    p.sp.x = GUILayout.TextField(p.sp.x, GUILayout.Width(50));
                    if (!p.sp.x.Equals(temp_string) && FUtilities.FloatTryParse(p.sp.x, out temp_float))
                    {
                        p.p.x = temp_float;
                    }
                    temp_string = p.sp.y;
                    p.sp.y = GUILayout.TextField(p.sp.y, GUILayout.Width(50));
                    if (!p.sp.y.Equals(temp_string) && FUtilities.FloatTryParse(p.sp.y, out temp_float))
                    {
                        p.p.y = temp_float;
                    }
                    temp_string = p.sp.z;
                    p.sp.z = GUILayout.TextField(p.sp.z, GUILayout.Width(50));
                    if (!p.sp.z.Equals(temp_string) && FUtilities.FloatTryParse(p.sp.z, out temp_float))
                    {
                        p.p.z = temp_float;
                    }
                    GUILayout.EndHorizontal();
                    GUILayout.EndVertical();
                }
                if (GUILayout.Button("Add Point"))
                {
                    RPoint p = new RPoint();
                    // New points start at (1,1,1) with matching text fields and a freshly
                    // allocated id.
                    p.p = Vector3.one;
                    p.sp = RLine.CreateSVector(p.p);
                    p.id = AllocateId;

                    roof.points.Add(p);
                }
            }

            showLines = GUILayout.Toggle(showLines, "Show lines");
            if (showLines)
            {
                for (int i = 0; i < roof.lines.Count; i++)
                {
                    GUILayout.BeginVertical(GUI.skin.box);
                    RLine l = roof.lines[i];
                    GUILayout.BeginHorizontal();
                    GUILayout.Label("Line " + l.id.ToString());
                    if (GUILayout.Button("delete"))
                    {
                        roof.lines.RemoveAt(i);
                        GUILayout.EndHorizontal();
                        break;
                    }
                    // selectedLine holds the selected line's id, with -1 meaning none; Update
                    // draws that line green instead of red.
                    if (selectedLine != l.id)
                    {
                        if (GUILayout.Button("Select"))
                        {
                            selectedLine = l.id;
                        }
                    }
                    else
                    {
                        if (GUILayout.Button("DeSelect"))
                        {
                            selectedLine = -1;
                        }
                    }
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                    GUILayout.Label("P1:");
                    temp_string = l.p1_s;
                    l.p1_s = GUILayout.TextField(l.p1_s, GUILayout.Width(50));
                    // A changed id is resolved at once; text that matches no point id sets the
                    // reference to null, and the line is not drawn until it matches.
                    if (!l.p1_s.Equals(temp_string))
                    {
                        RPoint rp = roof.FindPoint(l.p1_s);
                        l.p1 = rp;
                    }
                    GUILayout.Space(20);
                    GUILayout.Label("P2:");
                    temp_string = l.p2_s;
                    l.p2_s = GUILayout.TextField(l.p2_s, GUILayout.Width(50));
                    if (!l.p2_s.Equals(temp_string))
                    {
                        RPoint rp = roof.FindPoint(l.p2_s);
                        l.p2 = rp;
                    }
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                    GUILayout.Label("PROPS:");
                    l.props = GUILayout.TextField(l.props);
                    GUILayout.EndHorizontal();
                    GUILayout.EndVertical();
                }
                if (GUILayout.Button("Add Line"))
                {
                    RLine l = new RLine();
                    l.id = AllocateId;
                    roof.lines.Add(l);
                }
            }

            showSections = GUILayout.Toggle(showSections, "Show sections");
            if (showSections)
            {

                for (int i = 0; i < roof.sections.Count; i++)
                {
                    GUILayout.BeginVertical(GUI.skin.box);
                    RSection s = roof.sections[i];
                    GUILayout.BeginHorizontal();
                    // Sections are labelled by their list position starting at 1, so labels shift
                    // when an earlier section is deleted.
                    GUILayout.Label("Section " + (i + 1).ToString());
                    if (GUILayout.Button("delete"))
                    {
                        roof.sections.RemoveAt(i);
                        GUILayout.EndHorizontal();
                        break;
                    }
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                    GUILayout.Label("Lines:");
                    s.lines_s = GUILayout.TextField(s.lines_s);
                    GUILayout.EndHorizontal();
                    GUILayout.EndVertical();
                }
                if (GUILayout.Button("Add section"))
                {
                    RSection s = new RSection();
                    s.lines = new List<int>();
                    roof.sections.Add(s);
                }
            }
            GUILayout.EndScrollView();
        }
        GUILayout.EndVertical();
    }

    /// <summary>
    /// Replaces the current roof with the parsed file content, dropping any unsaved edits.
    /// </summary>
    private void LoadRoof(string _path)
    {
        string t = File.ReadAllText(_path);
        Debug.Log("read: " + t);
        roof = CreateRoof(t);
    }

    public RoofDescriptor CreateRoof(string text)
    {
        string[] lines = text.Split('|');
        RoofDescriptor rf = new RoofDescriptor();
        rf.sections = new List<RSection>();
        rf.lines = new List<RLine>();
        rf.points = new List<RPoint>();

        for (int i = 0; i < lines.Length; i++)
        {
            if (lines[i].Contains("point"))
            {
                RPoint rp = new RPoint();
                // Inside a point record, the piece holding "point" gives the id after its colon,
                // and every other piece is read as x,y,z coordinates.
                string[] ln = lines[i].Split(';');
                foreach (string s in ln)
                {
                    if (s.Contains("point"))
                    {
                        rp.id = int.Parse(s.Split(':')[1]);
                        // Raising the shared counter to each loaded id keeps ids allocated later
                        // from colliding with ids in the file.
                        AllocateId = rp.id;
                    }
                    else
                    {
                        string[] spl = s.Split(',');
                        Vector3 v = new Vector3();
                        FUtilities.FloatTryParse(spl[0], out v.x);
                        FUtilities.FloatTryParse(spl[1], out v.y);
                        FUtilities.FloatTryParse(spl[2], out v.z);
                        rp.p = v;
                        rp.sp = RLine.CreateSVector(v);
                    }
                }
                rf.points.Add(rp);
            }
            else if (lines[i].Contains("line"))
            {
                RLine rl = new RLine();
                string[] ln = lines[i].Split(';');
                // Line fields are positional: the id after the colon in the first field, the two
                // point ids in the second, and props as the third; int.Parse throws if the id is
                // not an integer.
                rl.id = int.Parse(ln[0].Split(':')[1]);
                AllocateId = rl.id;
                rl.p1_s = ln[1].Split(',')[0];
                rl.p2_s = ln[1].Split(',')[1];
                rl.props = ln[2];
                rf.lines.Add(rl);

            }
            else if (lines[i].Contains("section"))
            {
                RSection rs = new RSection();
                // Takes the text after the colon as the section's lines text.
                rs.lines_s = lines[i].Split(':')[1];
                rf.sections.Add(rs);
            }
        }
        rf.FoundAllLines();
        return rf;
    }

    private void SaveRoofLocal(string _fileName)
    {
        if (roof == null)
        {
            return;
        }
        string res = ExportRoof(roof);
        // Writes to path plus the name plus .roofConf; this StreamWriter constructor replaces any
        // existing file of that name.
        StreamWriter writer = new StreamWriter(path + _fileName + ".roofConf");
        writer.Write(res);
        writer.Close();
    }

    /// <summary>
    /// Emits points, then lines, then sections, ending each record with '|' in the form CreateRoof
    /// reads.
    /// </summary>
    private string ExportRoof(RoofDescriptor _r)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        for (int i = 0; i < roof.points.Count; i++)
        {
            sb.AppendFormat("point:{0};", roof.points[i].id);
            // Coordinates use the invariant culture so the decimal separator is a dot and cannot
            // clash with the commas between x, y and z; point 4 at (1, 2.5, 0) becomes
            // "point:4;1,2.5,0|".
            sb.AppendFormat("{0},{1},{2}|", roof.points[i].p.x.ToString(System.Globalization.CultureInfo.InvariantCulture), roof.points[i].p.y.ToString(System.Globalization.CultureInfo.InvariantCulture), roof.points[i].p.z.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        for (int i = 0; i < roof.lines.Count; i++)
        {
            sb.AppendFormat("line:{0};", roof.lines[i].id);
            // Point ids are saved as typed rather than taken from the resolved references, so a
            // line keeps its ids even while they match no point.
            sb.AppendFormat("{0},{1};", roof.lines[i].p1_s, roof.lines[i].p2_s);
            sb.AppendFormat("{0}|", roof.lines[i].props);
        }
        for (int i = 0; i < roof.sections.Count; i++)
        {
            sb.AppendFormat("section:{0}|", roof.sections[i].lines_s);
        }

        return sb.ToString();
    }

    /// <summary>
    /// While a roof exists, a drawing delegate is handed to GLDrawer every frame; the delegate
    /// reads roof and selectedLine when it runs, not when it is added.
    /// </summary>
    void Update()
    {
        if (roof != null)
        {
            GLDrawer.AddDrawer(() =>
            {
                GL.Begin(GL.LINES);
                for (int i = 0; i < roof.lines.Count; i++)
                {
                    // Lines with an unresolved endpoint are skipped; each other line becomes one
                    // GL segment between its points' positions.
                    if (roof.lines[i].p1 != null && roof.lines[i].p2 != null)
                    {
                        if (selectedLine != roof.lines[i].id)
                        {
                            GL.Color(Color.red);
                        }
                        else
                        {
                            GL.Color(Color.green);
                        }
                        GL.Vertex(roof.lines[i].p1.p);
                        GL.Vertex(roof.lines[i].p2.p);
                    }
                }
                GL.End();
            }
            );
        }
    }
}
