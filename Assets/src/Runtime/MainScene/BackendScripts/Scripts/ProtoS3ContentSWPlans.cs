/*
 * Defines two protobuf-net messages. PWallPlan carries an id, a wall-part id, a PVector3 position
 * and an options string. PWallsPlans carries two ints and seven repeated members holding labels,
 * polylines, tables, dimension lines, notes, figures and polygonal chains; it has no list of
 * PWallPlan. Every list getter swaps null for an empty list, so callers can iterate or add without
 * null checks. Both classes keep unknown fields through IExtensible.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;

namespace MainScene
{
  [ProtoContract(Name = "PWallPlan")]
  [Serializable]
  public class PWallPlan: IExtensible
  {
    /// <summary>
    /// Zero is the default and is never written. A stored id of 0 therefore cannot be told apart
    /// from an id that was never set.
    /// </summary>
    private int _id;
    
    [ProtoMember(1, IsRequired = false, Name = "id", DataFormat = DataFormat.TwosComplement)]
    [DefaultValue(0)]
    public int id
    {
      get => _id;
      set => _id = value;
    }

    private string _wallPartId = "";
    
    [ProtoMember(2, IsRequired = false, Name = "wallPartId", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("")]
    public string wallPartId
    {
      get => _wallPartId;
      set => _wallPartId = value;
    }

    /// <summary>
    /// There is no initializer, so position stays null until it is assigned.
    /// DefaultValue((String)null) matches that: a null position is not written, and a message
    /// without tag 3 decodes with position still null, so readers must check it before use.
    /// </summary>
    private PVector3 _position;

    [ProtoMember(3, IsRequired = false, Name = "position", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue((String)null)]
    public PVector3 position
    {
      get => _position;
      set => _position = value;
    }

    private string _options = "";
    
    [ProtoMember(4, IsRequired = false, Name = "options", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("")]
    public string options
    {
      get => _options;
      set => _options = value;
    }

    private IExtension extensionObject;
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
  
  [ProtoContract(Name = "PWallsPlans")]
  [Serializable]
  public class PWallsPlans: IExtensible
  {
    private int _id;
    
    [ProtoMember(1, IsRequired = false, Name = "id", DataFormat = DataFormat.TwosComplement)]
    [DefaultValue(0)]
    public int id
    {
      get => _id;
      set => _id = value;
    }

    private int _forPobjId;
    
    [ProtoMember(2, IsRequired = false, Name = "forPobjId", DataFormat = DataFormat.TwosComplement)]
    [DefaultValue(0)]
    public int forPobjId
    {
      get => _forPobjId;
      set => _forPobjId = value;
    }

    /// <summary>
    /// The list starts empty, and protobuf-net adds decoded items to whatever list the getter
    /// returns. Deserializing into an instance that already holds labels therefore appends to them
    /// rather than replacing them.
    /// </summary>
    private List<PLabel> _labels = new List<PLabel>();

    /// <summary>
    /// Repeated members take no DefaultValue: each element is written as its own tag-3 entry, and
    /// an empty list writes nothing.
    /// </summary>
    [ProtoMember(3, Name = "labels", DataFormat = DataFormat.Default)]
    public List<PLabel> labels
    {
      // A null assigned through the setter is replaced here with a fresh empty list on the next
      // read. Since null and empty both write nothing, both decode as an empty list.
      get {
        if (_labels == null) {
          _labels = new List<PLabel>();
        }
        return _labels;
      }
      set => _labels = value;
    }

    private List<PPolyLine> _polyLines = new List<PPolyLine>();
    
    [ProtoMember(4, Name = "polyLines", DataFormat = DataFormat.Default)]
    public List<PPolyLine> polyLines
    {
      get {
        if (_polyLines == null) {
          _polyLines = new List<PPolyLine>();
        }
      
        return _polyLines;
      }
      set => _polyLines = value;
    }

    private List<PDrawedTable> _tables = new List<PDrawedTable>();
    
    [ProtoMember(5, Name = "tables", DataFormat = DataFormat.Default)]
    public List<PDrawedTable> tables
    {
      get
      {
        if (_tables == null)
        {
          _tables = new List<PDrawedTable>();
        }
      
        return _tables;
      }
      set => _tables = value;
    }
    
    /// <summary>
    /// Follows the same null-to-empty getter shape as the lists above, so callers can append to
    /// dimensionLines, notes, figures or polygonalChains directly.
    /// </summary>
    private List<PDimensionLine> _dimensionLines = new List<PDimensionLine>();
    [ProtoMember(6, Name = "dimensionLines", DataFormat = DataFormat.Default)]
    public List<PDimensionLine> dimensionLines
    {
      get
      {
        if (_dimensionLines == null)
        {
          _dimensionLines = new List<PDimensionLine>();
        }
      
        return _dimensionLines;
      }
      set => _dimensionLines = value;
    }
    
    private List<PNoteObject> _notes = new List<PNoteObject>();
    [ProtoMember(7, Name = "notes", DataFormat = DataFormat.Default)]
    public List<PNoteObject> notes
    {
      get
      {
        if (_notes == null)
        {
          _notes = new List<PNoteObject>();
        }
        return _notes;
      }
      set => _notes = value;
    }

    private List<PFigure2D> _figures = new List<PFigure2D>();
    [ProtoMember(8, Name = "figures", DataFormat = DataFormat.Default)]
    public List<PFigure2D> figures
    {
      get
      {
        if (_figures == null)
        {
          _figures = new List<PFigure2D>();
        }
        return _figures;
      }
      set => _figures = value;
    }

    private List<PPolygonalChain> _polygonalChains = new List<PPolygonalChain>();
    [ProtoMember(9, Name = "polygonalChains", DataFormat = DataFormat.Default)]
    public List<PPolygonalChain> polygonalChains
    {
      get
      {
        if (_polygonalChains == null)
        {
          _polygonalChains = new List<PPolygonalChain>();
        }
        return _polygonalChains;
      }
      set => _polygonalChains = value;
    }

    /// <summary>
    /// Same unknown-field store as in PWidgetSettings. Tags above 9 from a newer schema are kept
    /// and written back.
    /// </summary>
    private IExtension extensionObject;
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
}
