/*
 * Defines the PDimensionLine protobuf-net contract, a data holder for a line between two
 * PPolyLinePoint ends with text, style and color settings and a sortIndex. Values move only
 * through the serializer, which uses tag numbers 1 to 13 as the stored identity of each property
 * and omits any value equal to its DefaultValue. Unknown tags are kept in the extension object and
 * written back on save.
 */
namespace MainScene {
using System;
using ProtoBuf;


  [global::System.Serializable, ProtoContract(Name=@"PDimensionLine")]
  public class PDimensionLine : global::ProtoBuf.IExtensible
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
    /// p1 and p2 are embedded messages that stay null unless they are set or present in the stream,
    /// so code that draws the line must handle a missing end.
    /// </summary>
    private MainScene.PPolyLinePoint _p1 = null;
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"p1", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public MainScene.PPolyLinePoint p1
    {
      get { return _p1; }
      set { _p1 = value; }
    }
    private MainScene.PPolyLinePoint _p2 = null;
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"p2", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public MainScene.PPolyLinePoint p2
    {
      get { return _p2; }
      set { _p2 = value; }
    }
    private string _options = "";
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"options", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string options
    {
      get { return _options; }
      set { _options = value; }
    }
    private bool _flipText;
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"flipText", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(default(bool))]
    public bool flipText
    {
      get { return _flipText; }
      set { _flipText = value; }
    }
    /// <summary>
    /// showUnits starts true and its DefaultValue is also true, so true is never written and only
    /// false appears in the stream. The initializer and the attribute must change together. If the
    /// initializer became false while the attribute stayed true, a true value would be skipped on
    /// write and read back as false.
    /// </summary>
    private bool _showUnits = true;
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"showUnits", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(true)]
    public bool showUnits
    {
      get { return _showUnits; }
      set { _showUnits = value; }
    }
    /// <summary>
    /// fontSize and indent default to zero, and zero is not written. No range check is applied, so
    /// zero or negative sizes pass through unchanged.
    /// </summary>
    private int _fontSize;
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"fontSize", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int fontSize
    {
      get { return _fontSize; }
      set { _fontSize = value; }
    }
    /// <summary>
    /// p1Type and p2Type are separate ints paired with p1 and p2 by name only; nothing here ties
    /// them to the points or limits their values.
    /// </summary>
    private int _p1Type;
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"p1Type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int p1Type
    {
      get { return _p1Type; }
      set { _p1Type = value; }
    }
    private int _p2Type;
    [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"p2Type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int p2Type
    {
      get { return _p2Type; }
      set { _p2Type = value; }
    }
    private MainScene.PColor _lineColor = null;
    [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"lineColor", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public MainScene.PColor lineColor
    {
      get { return _lineColor; }
      set { _lineColor = value; }
    }
    private MainScene.PColor _fontColor = null;
    [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"fontColor", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public MainScene.PColor fontColor
    {
      get { return _fontColor; }
      set { _fontColor = value; }
    }
    private int _indent;
    [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name=@"indent", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int indent
    {
      get { return _indent; }
      set { _indent = value; }
    }
    private int _sortIndex;
    [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name=@"sortIndex", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int sortIndex
    {
      get { return _sortIndex; }
      set { _sortIndex = value; }
    }
    /// <summary>
    /// Stores fields with tags this class does not declare, so a line read from a stream that has
    /// extra tags keeps them when it is saved again.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
}
