/// <summary>
/// Keys of the tables a parametric hole (FSParametricHole) is stored in.
/// </summary>
public static class BasicParams
{
    /// <summary>
    /// These strings are the keys in stored tables, so renaming one stops existing data from
    /// loading that field. alias also serves as the default value of FSProfile.alias.
    /// </summary>
    public const string alias = "alias";
    public const string backGlassIndex = "backGlassIndex";
    public const string caption = "caption";
    public const string close = "close";
    public const string eID = "eID";
    public const string eIndex = "eIndex";
    public const string end = "end";
    public const string frontGlassIndex = "frontGlassIndex";
    public const string handlePivot = "handlePivot";
    public const string id = "id";
    public const string isUnion = "isUnion";
    public const string lids = "lids";
    public const string lines = "lines";
    public const string matId = "matId";
    public const string matType = "matType";
    public const string materials = "materials";
    public const string moldingType = "moldingType";
    /// <summary>
    /// Key for PHSection.maldings.
    /// </summary>
    public const string moldings = "moldings";
    public const string open = "open";
    public const string openType = "openType";
    public const string open_in = "open_in";
    public const string open_out = "open_out";
    public const string openbase = "openbase";
    public const string otlivLines = "otlivLines";
    public const string outContourIDS = "outContourIDS";
    public const string outbase = "outbase";
    public const string p1 = "p1";
    public const string p2 = "p2";
    public const string parentId = "parentId";
    public const string pids = "pids";
    /// <summary>
    /// Used both for the hole's point list and for each FSProfileLine's points.
    /// </summary>
    public const string points = "points";
    public const string pos = "pos";
    public const string profileAlias = "profileAlias";
    public const string radius = "radius";
    public const string rotatePivot = "rotatePivot";
    public const string sID = "sID";
    public const string sIndex = "sIndex";
    public const string sections = "sections";
    public const string sillLines = "sillLines";
    public const string size = "size";
    public const string start = "start";
    public const string type = "type";
    public const string unions = "unions";
    public const string version = "version";
}
