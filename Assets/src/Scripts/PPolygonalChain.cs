/*
 * Defines PPolygonalChain, a protobuf-net data contract for a chain of PPolyLinePoint values with
 * line color, type and width, two end-type ints and a sortIndex. Like the other figure contracts
 * it has no logic: tag numbers 1 to 9 identify members on the wire, default values are omitted,
 * and unknown tags survive in the extension object.
 */
namespace MainScene {
using System;
using ProtoBuf;
using System.Collections.Generic;


  [global::System.Serializable, ProtoContract(Name=@"PPolygonalChain")]
  public class PPolygonalChain : global::ProtoBuf.IExtensible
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
    /// <summary>
    /// The wire keeps repeated entries in list order, so the vertex sequence is preserved across
    /// save and load. The getter swaps a null list for an empty one, and an empty chain writes no
    /// tag-3 entries.
    /// </summary>
    private global::System.Collections.Generic.List<MainScene.PPolyLinePoint> _points = new global::System.Collections.Generic.List<MainScene.PPolyLinePoint>();
    [global::ProtoBuf.ProtoMember(3, Name=@"points", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<MainScene.PPolyLinePoint> points
    {
      get
      {
        if (_points == null) _points = new global::System.Collections.Generic.List<MainScene.PPolyLinePoint>();
        return _points;
      }
      set { _points = value; }
    }

    /// <summary>
    /// p1Type and p2Type are not tied to any index in points by this class, so a chain with one or
    /// zero points still carries both.
    /// </summary>
    private int _p1Type;
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"p1Type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int p1Type
    {
      get { return _p1Type; }
      set { _p1Type = value; }
    }
    private int _p2Type;
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"p2Type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int p2Type
    {
      get { return _p2Type; }
      set { _p2Type = value; }
    }
    private MainScene.PColor _lineColor = null;
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"lineColor", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public MainScene.PColor lineColor
    {
      get { return _lineColor; }
      set { _lineColor = value; }
    }
    private int _sortIndex;
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"sortIndex", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int sortIndex
    {
      get { return _sortIndex; }
      set { _sortIndex = value; }
    }
    /// <summary>
    /// lineType and lineWidth default to zero and are then omitted. Negative values are accepted
    /// and cost ten bytes each on the wire.
    /// </summary>
    private int _lineType;
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"lineType", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int lineType
    {
      get { return _lineType; }
      set { _lineType = value; }
    }
    private int _lineWidth;
    [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"lineWidth", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int lineWidth
    {
      get { return _lineWidth; }
      set { _lineWidth = value; }
    }
    /// <summary>
    /// Unknown fields are held here and written back when the chain is saved.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
}
