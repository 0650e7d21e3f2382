/*
 * Defines the PDrawedTable protobuf-net contract for a table figure. It holds placement, size and
 * rotation as PVector3 messages, a border style, a cell list, and per-column and per-row integer
 * lists. The type only holds data: the serializer reads and writes it by tag numbers 1 to 14 and
 * skips values equal to their DefaultValue. Nothing in this class checks that the cell list or the
 * size lists agree with rowCount and columnCount, so whatever code fills them must keep them
 * consistent.
 */
namespace MainScene {
using System;
using ProtoBuf;
using System.Collections.Generic;


  [global::System.Serializable, ProtoContract(Name=@"PDrawedTable")]
  public class PDrawedTable : global::ProtoBuf.IExtensible
  {
    private int _id;
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int id
    {
      get { return _id; }
      set { _id = value; }
    }
    private string _options = "";
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"options", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string options
    {
      get { return _options; }
      set { _options = value; }
    }
    private MainScene.PColor _borderColor = null;
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"borderColor", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public MainScene.PColor borderColor
    {
      get { return _borderColor; }
      set { _borderColor = value; }
    }
    private int _sortIndex;
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"sortIndex", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int sortIndex
    {
      get { return _sortIndex; }
      set { _sortIndex = value; }
    }
    private int _borderThickness;
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"borderThickness", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int borderThickness
    {
      get { return _borderThickness; }
      set { _borderThickness = value; }
    }
    private MainScene.PVector3 _pos = null;
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"pos", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public MainScene.PVector3 pos
    {
      get { return _pos; }
      set { _pos = value; }
    }
    private MainScene.PVector3 _size = null;
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"size", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public MainScene.PVector3 size
    {
      get { return _size; }
      set { _size = value; }
    }
    /// <summary>
    /// Repeated cells sit at tag 8 and are never null through the getter. An empty table writes no
    /// cell entries, and merging into an existing table appends cells rather than replacing them.
    /// </summary>
    private global::System.Collections.Generic.List<MainScene.PDrawedTableCell> _cells = new global::System.Collections.Generic.List<MainScene.PDrawedTableCell>();
    [global::ProtoBuf.ProtoMember(8, Name=@"cells", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<MainScene.PDrawedTableCell> cells
    {
      get
      {
        if (_cells == null) _cells = new global::System.Collections.Generic.List<MainScene.PDrawedTableCell>();
        return _cells;
      }
      set { _cells = value; }
    }

    /// <summary>
    /// visible starts true with a matching DefaultValue. A visible table therefore writes nothing
    /// for tag 9, and a stream without it reads back as visible; only hidden tables store the flag.
    /// </summary>
    private bool _visible = true;
    [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"visible", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(true)]
    public bool visible
    {
      get { return _visible; }
      set { _visible = value; }
    }
    /// <summary>
    /// rowCount and columnCount use the non-zero defaults 3 and 4. A table with 3 rows omits tag 10
    /// and reads back 3 from the initializer. A table with 0 rows does write 0, because 0 differs
    /// from the default.
    /// </summary>
    private int _rowCount = 3;
    [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"rowCount", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(3)]
    public int rowCount
    {
      get { return _rowCount; }
      set { _rowCount = value; }
    }
    private int _columnCount = 4;
    [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"columnCount", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(4)]
    public int columnCount
    {
      get { return _columnCount; }
      set { _columnCount = value; }
    }
    private MainScene.PVector3 _rot = null;
    [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name=@"rot", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public MainScene.PVector3 rot
    {
      get { return _rot; }
      set { _rot = value; }
    }
    /// <summary>
    /// Each width is its own varint entry under tag 13 because IsPacked is not set, so a list [120,
    /// 80] is written as two tag-13 fields. The getter recreates the list if null was assigned.
    /// </summary>
    private global::System.Collections.Generic.List<int> _columnsWidths = new global::System.Collections.Generic.List<int>();
    [global::ProtoBuf.ProtoMember(13, Name=@"columnsWidths", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public global::System.Collections.Generic.List<int> columnsWidths
    {
      get
      {
        if (_columnsWidths == null) _columnsWidths = new global::System.Collections.Generic.List<int>();
        return _columnsWidths;
      }
      set { _columnsWidths = value; }
    }

    /// <summary>
    /// rowsHeights mirrors columnsWidths at tag 14, with the same null-safe getter and unpacked
    /// encoding.
    /// </summary>
    private global::System.Collections.Generic.List<int> _rowsHeights = new global::System.Collections.Generic.List<int>();
    [global::ProtoBuf.ProtoMember(14, Name=@"rowsHeights", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public global::System.Collections.Generic.List<int> rowsHeights
    {
      get
      {
        if (_rowsHeights == null) _rowsHeights = new global::System.Collections.Generic.List<int>();
        return _rowsHeights;
      }
      set { _rowsHeights = value; }
    }

    /// <summary>
    /// Unknown fields read from the stream are kept here and written out again on save.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
}
