/*
 * Declares two protobuf-net message contracts, PContour and PFigure2D. Their public properties
 * wrap private backing fields, and the serializer writes and reads them by the numbers in their
 * ProtoMember tags. Neither class has logic of its own: the serializer fills the fields on read
 * and reads them back on write. Any field equal to its DefaultValue is left off the wire and comes
 * back from its initializer. Both classes keep fields with undeclared tags in an extension object,
 * so such data survives a read-then-write round trip, and nested PVector2, PVector3, PSurface and
 * PColor values travel as embedded messages under their own contracts.
 */
namespace MainScene {
using System;
using ProtoBuf;
using System.Collections.Generic;

/// <summary>
/// Contour record holding sizes, two orientation ints, a point list, a color list, placement and
/// ids. The ProtoContract Name is only the schema name; stored data identifies each member by its
/// tag number, so tags 1 to 16 must not be renumbered or reused.
/// </summary>
[global::System.Serializable, ProtoContract(Name=@"PContour")]
  public class PContour : global::ProtoBuf.IExtensible
  {
    private int _width;
    /// <summary>
    /// TwosComplement writes the int as a plain varint: small non-negative values take one or two
    /// bytes, but any negative width takes ten bytes on the wire. A zero width matches DefaultValue
    /// and is not written at all.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"width", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int width
    {
      get { return _width; }
      set { _width = value; }
    }
    private int _height;
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"height", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int height
    {
      get { return _height; }
      set { _height = value; }
    }
    private int _h_orientation;
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"h_orientation", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int h_orientation
    {
      get { return _h_orientation; }
      set { _h_orientation = value; }
    }
    private int _v_orientation;
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"v_orientation", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int v_orientation
    {
      get { return _v_orientation; }
      set { _v_orientation = value; }
    }
    private int _type;
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int type
    {
      get { return _type; }
      set { _type = value; }
    }
    /// <summary>
    /// Repeated tag 7 has no IsPacked, so each point is written as its own length-delimited entry.
    /// Merging a stream into an existing instance adds to the points already in the list rather
    /// than replacing them.
    /// </summary>
    private global::System.Collections.Generic.List<MainScene.PVector2> _points = new global::System.Collections.Generic.List<MainScene.PVector2>();
    [global::ProtoBuf.ProtoMember(7, Name=@"points", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<MainScene.PVector2> points
    {
      get
      {
        // Swaps a null assigned through the setter for an empty list, so readers and the
        // serializer never see null here; an empty list writes no entries.
        if (_points == null) _points = new global::System.Collections.Generic.List<MainScene.PVector2>();
        return _points;
      }
      set { _points = value; }
    }
    private int _length;
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"length", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int length
    {
      get { return _length; }
      set { _length = value; }
    }
    private int _controlId;
    [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"controlId", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int controlId
    {
      get { return _controlId; }
      set { _controlId = value; }
    }
    private global::System.Collections.Generic.List<MainScene.PSurface> _colors = new global::System.Collections.Generic.List<MainScene.PSurface>();
    [global::ProtoBuf.ProtoMember(10, Name=@"colors", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<MainScene.PSurface> colors
    {
      get
      {
        if (_colors == null) _colors = new global::System.Collections.Generic.List<MainScene.PSurface>();
        return _colors;
      }
      set { _colors = value; }
    }

    /// <summary>
    /// Tag 1 is declared after tag 10, and only the number matters, not the position. An empty
    /// lotid equals the DefaultValue and is omitted, and an absent lotid reads back as the empty
    /// initializer.
    /// </summary>
    private string _lotid = "";
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"lotid", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string lotid
    {
      get { return _lotid; }
      set { _lotid = value; }
    }
    /// <summary>
    /// Embedded message with a null default: a null pos is not written, and a stream without tag 11
    /// leaves it null, so callers must check it before use. rot at tag 12 follows the same rule.
    /// </summary>
    private MainScene.PVector3 _pos = null;
    [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"pos", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public MainScene.PVector3 pos
    {
      get { return _pos; }
      set { _pos = value; }
    }
    private MainScene.PVector3 _rot = null;
    [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name=@"rot", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public MainScene.PVector3 rot
    {
      get { return _rot; }
      set { _rot = value; }
    }
    private int _wallId;
    [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name=@"wallId", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int wallId
    {
      get { return _wallId; }
      set { _wallId = value; }
    }
    /// <summary>
    /// Bools are written as varint 0 or 1. False is the default and is skipped, so only true values
    /// of modern and includeToPlan appear in the stream.
    /// </summary>
    private bool _modern;
    [global::ProtoBuf.ProtoMember(14, IsRequired = false, Name=@"modern", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(default(bool))]
    public bool modern
    {
      get { return _modern; }
      set { _modern = value; }
    }
    private bool _includeToPlan;
    [global::ProtoBuf.ProtoMember(15, IsRequired = false, Name=@"includeToPlan", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(default(bool))]
    public bool includeToPlan
    {
      get { return _includeToPlan; }
      set { _includeToPlan = value; }
    }
    private string _options = "";
    [global::ProtoBuf.ProtoMember(16, IsRequired = false, Name=@"options", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string options
    {
      get { return _options; }
      set { _options = value; }
    }
    /// <summary>
    /// Holds fields read from the stream whose tags this class does not declare. GetExtensionObject
    /// creates it lazily only when createIfMissing is true, and the serializer writes its content
    /// back out so unknown data is not dropped.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  
  /// <summary>
  /// Two-dimensional figure record with fill and line colors, line style ints, size, position and
  /// an int angle, plus a sortIndex. Its tags run 1 to 12, independent of PContour's numbering.
  /// </summary>
  [global::System.Serializable, ProtoContract(Name=@"PFigure2D")]
  public class PFigure2D : global::ProtoBuf.IExtensible
  {
    private int _id;
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int id
    {
      get { return _id; }
      set { _id = value; }
    }
    /// <summary>
    /// fillColor and lineColor start null and stay null when absent from the stream; a figure read
    /// without colors has no fallback color in this class.
    /// </summary>
    private MainScene.PColor _fillColor = null;
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"fillColor", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public MainScene.PColor fillColor
    {
      get { return _fillColor; }
      set { _fillColor = value; }
    }
    private MainScene.PColor _lineColor = null;
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"lineColor", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public MainScene.PColor lineColor
    {
      get { return _lineColor; }
      set { _lineColor = value; }
    }
    private int _type;
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int type
    {
      get { return _type; }
      set { _type = value; }
    }
    private int _lineType;
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"lineType", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int lineType
    {
      get { return _lineType; }
      set { _lineType = value; }
    }
    private int _lineWidth;
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"lineWidth", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int lineWidth
    {
      get { return _lineWidth; }
      set { _lineWidth = value; }
    }
    private int _sortIndex;
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"sortIndex", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int sortIndex
    {
      get { return _sortIndex; }
      set { _sortIndex = value; }
    }
    private int _width;
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"width", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int width
    {
      get { return _width; }
      set { _width = value; }
    }
    private int _height;
    [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"height", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int height
    {
      get { return _height; }
      set { _height = value; }
    }
    private MainScene.PVector3 _pos = null;
    [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"pos", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public MainScene.PVector3 pos
    {
      get { return _pos; }
      set { _pos = value; }
    }
    /// <summary>
    /// angle is an int, so fractional values cannot be stored, and a negative angle costs ten bytes
    /// under TwosComplement.
    /// </summary>
    private int _angle;
    [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"angle", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int angle
    {
      get { return _angle; }
      set { _angle = value; }
    }
    /// <summary>
    /// options is a free-form string; like every string here, an empty value is skipped on write
    /// and restored from the initializer on read.
    /// </summary>
    private string _options = "";
    [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name=@"options", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string options
    {
      get { return _options; }
      set { _options = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
}
