/*
 * Holds one flat set of widget settings as a protobuf-net message with optional members tagged 1
 * to 44. Most values that look numeric are kept as strings, so whatever reads them has to parse
 * the text and cope with text that does not parse; only the seven max* members are ints, and ten
 * are bools. Each field initializer equals the DefaultValue on its property. protobuf-net leaves
 * out a member whose value equals that default, so a freshly built instance serializes to an empty
 * message, and a reader rebuilds the values from the initializers. Fields this contract does not
 * know are kept through the IExtensible store and written back out.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace MainScene
{
  /// <summary>
  /// The contract name only labels the message in generated schemas. On the wire each member is
  /// identified by its ProtoMember tag alone, so tags 1 to 44 must not be renumbered or reused once
  /// data has been stored. The C# property names can change without affecting the wire, because
  /// each ProtoMember carries its own Name.
  /// </summary>
  [ProtoContract(Name = "PWidgetSettings")]
  [Serializable]
  public class PWidgetSettings: IExtensible
  {
    /// <summary>
    /// Kept as text: the default here is the string "1000", not a number. A value such as "1000.0"
    /// does not equal the default, so it is written out even though it parses to the same number.
    /// </summary>
    private string _planHeight = "1000";
    
    /// <summary>
    /// IsRequired = false together with DefaultValue("1000") makes protobuf-net skip tag 1 while
    /// the value is exactly "1000". A reader that finds no tag 1 keeps the initializer. Changing
    /// the default therefore changes what every stored message that omitted this field decodes to.
    /// </summary>
    [ProtoMember(1, IsRequired = false, Name = "planHeight", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("1000")]
    public string planHeight
    {
      get => _planHeight;
      set => _planHeight = value;
    }

    /// <summary>
    /// A null assigned to any of these string properties is not written either. After a round trip
    /// the property reads back as its initializer, here "1000", so null lasts only until the
    /// instance is serialized and read again.
    /// </summary>
    private string _planWidth = "1000";
    
    [ProtoMember(2, IsRequired = false, Name = "planWidth", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("1000")]
    public string planWidth
    {
      get => _planWidth;
      set => _planWidth = value;
    }

    private string _camAnX = "45";
    
    [ProtoMember(3, IsRequired = false, Name = "camAnX", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("45")]
    public string camAnX
    {
      get => _camAnX;
      set => _camAnX = value;
    }

    private string _camAnY = "45";
    
    [ProtoMember(4, IsRequired = false, Name = "camAnY", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("45")]
    public string camAnY
    {
      get => _camAnY;
      set => _camAnY = value;
    }

    private string _topWidth =   "1000";
    
    [ProtoMember(5, IsRequired = false, Name = "topWidth", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("1000")]
    public string topWidth
    {
      get => _topWidth;
      set => _topWidth = value;
    }

    private string _topHeight = "1000";
    
    [ProtoMember(6, IsRequired = false, Name = "topHeight", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("1000")]
    public string topHeight
    {
      get => _topHeight;
      set => _topHeight = value;
    }

    private string _s3DWidth = "1000";
    
    [ProtoMember(7, IsRequired = false, Name = "s3DWidth", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("1000")]
    public string s3DWidth
    {
      get => _s3DWidth;
      set => _s3DWidth = value;
    }

    private string _s3DHeight = "1000";
    
    [ProtoMember(8, IsRequired = false, Name = "s3DHeight", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("1000")]
    public string s3DHeight
    {
      get => _s3DHeight;
      set => _s3DHeight = value;
    }

    private string _s360Width = "1000";
    
    [ProtoMember(9, IsRequired = false, Name = "s360Width", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("1000")]
    public string s360Width
    {
      get => _s360Width;
      set => _s360Width = value;
    }

    /// <summary>
    /// This default is "240", unlike the other width and height strings above, which all start at
    /// "1000". The initializer and the DefaultValue repeat the same literal, so the omit-on-default
    /// rule stays consistent.
    /// </summary>
    private string _s360Height = "240";
    
    [ProtoMember(10, IsRequired = false, Name = "s360Height", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("240")]
    public string s360Height
    {
      get => _s360Height;
      set => _s360Height = value;
    }


    private string _planPadding = "50";
    
    [ProtoMember(11, IsRequired = false, Name = "planPadding", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("50")]
    public string planPadding
    {
      get => _planPadding;
      set => _planPadding = value;
    }
    
    private string _planRotation = "0";
    
    [ProtoMember(12, IsRequired = false, Name = "planRotation", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("0")]
    public string planRotation
    {
      get => _planRotation;
      set => _planRotation = value;
    }

    /// <summary>
    /// The value is decimal text with a dot. Parsing it with the invariant culture gives 1.4. A
    /// culture that uses the comma as its decimal separator either rejects "1.4" or reads it as a
    /// different number.
    /// </summary>
    private string _cutTopHeight = "1.4";
    
    [ProtoMember(13, IsRequired = false, Name = "cutTopHeight", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("1.4")]
    public string cutTopHeight
    {
      get => _cutTopHeight;
      set => _cutTopHeight = value;
    }

    private string _cut3DHeight = "1.4";
    
    [ProtoMember(14, IsRequired = false, Name = "cut3DHeight", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("1.4")]
    public string cut3DHeight
    {
      get => _cut3DHeight;
      set => _cut3DHeight = value;
    }
    
    private string _cut360Height = "1.4";
    
    [ProtoMember(15, IsRequired = false, Name = "cut360Height", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("1.4")]
    public string cut360Height
    {
      get => _cut360Height;
      set => _cut360Height = value;
    }
    
    private string _tourFrameSize = "1000";
    
    [ProtoMember(16, IsRequired = false, Name = "tourFrameSize", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("1000")]
    public string tourFrameSize
    {
      get => _tourFrameSize;
      set => _tourFrameSize = value;
    }
    
    /// <summary>
    /// A whole-number count kept as text. For example, int.Parse("36") gives 36, and "36" itself is
    /// omitted on the wire because it equals the default.
    /// </summary>
    private string _framesCount = "36";
    
    [ProtoMember(17, IsRequired = false, Name = "framesCount", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("36")]
    public string framesCount
    {
      get => _framesCount;
      set => _framesCount = value;
    }

    /// <summary>
    /// Stored as six characters with no leading '#'. Code that needs a prefixed form has to add the
    /// '#' itself.
    /// </summary>
    private string _cutPlaneHexColor = "3e4852";
    
    [ProtoMember(18, IsRequired = false, Name = "cutPlaneHexColor", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("3e4852")]
    public string cutPlaneHexColor
    {
      get => _cutPlaneHexColor;
      set => _cutPlaneHexColor = value;
    }
    
    private string _cutPlaneLotId = "";
    
    [ProtoMember(19, IsRequired = false, Name = "cutPlaneLotId", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("")]
    public string cutPlaneLotId
    {
      get => _cutPlaneLotId;
      set => _cutPlaneLotId = value;
    }

    /// <summary>
    /// With a true default, protobuf-net writes tag 20 only when the value is false. An empty
    /// message therefore decodes to true, not to the false a bool field would hold without the
    /// initializer.
    /// </summary>
    private bool _cut3D = true;
    
    [ProtoMember(20, IsRequired = false, Name = "cut3D", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValueAttribute(true)]
    public bool cut3D
    {
      get => _cut3D;
      set => _cut3D = value;
    }

    private bool _cut360 = true;
    
    [ProtoMember(21, IsRequired = false, Name = "cut360", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValueAttribute(true)]
    public bool cut360
    {
      get => _cut360;
      set => _cut360 = value;
    }
   
    /// <summary>
    /// Defaults to false, unlike cut3D and cut360 above. Here it is the true value that gets
    /// written, and a message without tag 22 decodes as false.
    /// </summary>
    private bool _cutTop = false;

    [ProtoMember(22, IsRequired = false, Name = "cutTop", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool cutTop
    {
      get => _cutTop;
      set => _cutTop = value;
    }

    private bool _disableLight3D = false;

    [ProtoMember(23, IsRequired = false, Name = "disableLight3D", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue(false)]
    public bool disableLight3D
    {
      get => _disableLight3D;
      set => _disableLight3D = value;
    }
    
    private bool _disableLight360 = false;

    [ProtoMember(24, IsRequired = false, Name = "disableLight360", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue(false)]
    public bool disableLight360
    {
      get => _disableLight360;
      set => _disableLight360 = value;
    }
    
    private bool _disableLightTop = false;

    [ProtoMember(25, IsRequired = false, Name = "disableLightTop", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue(false)]
    public bool disableLightTop
    {
      get => _disableLightTop;
      set => _disableLightTop = value;
    }

    /// <summary>
    /// All four usePNG flags default to true. As with cut3D, only a false value reaches the wire.
    /// </summary>
    private bool _usePNGPlan = true;

    [ProtoMember(26, IsRequired = false, Name = "usePNGPlan", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue(true)]
    public bool usePNGPlan
    {
      get => _usePNGPlan;
      set => _usePNGPlan = value;
    }

    private bool _usePNG3D = true;

    [ProtoMember(27, IsRequired = false, Name = "usePNG3D", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue(true)]
    public bool usePNG3D
    {
      get => _usePNG3D;
      set => _usePNG3D = value;
    }

    private bool _usePNG360 = true;

    [ProtoMember(28, IsRequired = false, Name = "usePNG360", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue(true)]
    public bool usePNG360
    {
      get => _usePNG360;
      set => _usePNG360 = value;
    }

    private bool _usePNGTop = true;

    [ProtoMember(29, IsRequired = false, Name = "usePNGTop", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue(true)]
    public bool usePNGTop
    {
      get => _usePNGTop;
      set => _usePNGTop = value;
    }

    /// <summary>
    /// TwosComplement writes a plain varint. A value of 1000 equals the default and is omitted
    /// entirely. A value of 1200 takes two bytes after the tag. Any negative value takes ten bytes,
    /// because it is sign-extended to 64 bits before encoding.
    /// </summary>
    private int _maxTopWidth = 1000;
    [ProtoMember(30, IsRequired = false, Name = "maxTopWidth", DataFormat = DataFormat.TwosComplement)]
    [DefaultValue(1000)]
    public int maxTopWidth
    {
      get => _maxTopWidth;
      set => _maxTopWidth = value;
    }
    
    private int _maxTopHeight = 1000;
    [ProtoMember(31, IsRequired = false, Name = "maxTopHeight", DataFormat = DataFormat.TwosComplement)]
    [DefaultValue(1000)]
    public int maxTopHeight
    {
      get => _maxTopHeight;
      set => _maxTopHeight = value;
    }
    
    private int _max3DWidth = 1000;
    [ProtoMember(32, IsRequired = false, Name = "max3DWidth", DataFormat = DataFormat.TwosComplement)]
    [DefaultValue(1000)]
    public int max3DWidth
    {
      get => _max3DWidth;
      set => _max3DWidth = value;
    }
    
    private int _max3DHeight = 1000;
    [ProtoMember(33, IsRequired = false, Name = "max3DHeight", DataFormat = DataFormat.TwosComplement)]
    [DefaultValue(1000)]
    public int max3DHeight
    {
      get => _max3DHeight;
      set => _max3DHeight = value;
    }
    
    private int _max360Width = 1000;
    [ProtoMember(34, IsRequired = false, Name = "max360Width", DataFormat = DataFormat.TwosComplement)]
    [DefaultValue(1000)]
    public int max360Width
    {
      get => _max360Width;
      set => _max360Width = value;
    }
    
    private int _max360Height = 1000;
    [ProtoMember(35, IsRequired = false, Name = "max360Height", DataFormat = DataFormat.TwosComplement)]
    [DefaultValue(1000)]
    public int max360Height
    {
      get => _max360Height;
      set => _max360Height = value;
    }
    
    /// <summary>
    /// Unlike tourFrameSize, which holds the same default as text, this member is an int. Comparing
    /// the two means parsing the string side first.
    /// </summary>
    private int _maxTourSize = 1000;
    [ProtoMember(36, IsRequired = false, Name = "maxTourSize", DataFormat = DataFormat.TwosComplement)]
    [DefaultValue(1000)]
    public int maxTourSize
    {
      get => _maxTourSize;
      set => _maxTourSize = value;
    }

    private string _tourNewCamHeight = "1.4";
    
    [ProtoMember(37, IsRequired = false, Name = "tourNewCamHeight", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("1.4")]
    public string tourNewCamHeight
    {
      get => _tourNewCamHeight;
      set => _tourNewCamHeight = value;
    }

    private string _topRCAlias = "";
    
    [ProtoMember(38, IsRequired = false, Name = "topRCAlias", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("")]
    public string topRCAlias
    {
      get => _topRCAlias;
      set => _topRCAlias = value;
    }

    private string _s3DRCAlias = "";
    
    [ProtoMember(39, IsRequired = false, Name = "s3DRCAlias", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("")]
    public string s3DRCAlias
    {
      get => _s3DRCAlias;
      set => _s3DRCAlias = value;
    }

    private string _s360RCAlias = "";
    
    [ProtoMember(40, IsRequired = false, Name = "s360RCAlias", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("")]
    public string s360RCAlias
    {
      get => _s360RCAlias;
      set => _s360RCAlias = value;
    }

    private string _tourRCAlias = "";
    
    [ProtoMember(41, IsRequired = false, Name = "tourRCAlias", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("")]
    public string tourRCAlias
    {
      get => _tourRCAlias;
      set => _tourRCAlias = value;
    }
    
    /// <summary>
    /// The three stroke strings default to "0.25", "0.5" and "1". Only the exact literal counts as
    /// the default: "1.0" for strokeLWidth is not equal to "1", so it is written out.
    /// </summary>
    private string _strokeSWidth = "0.25";
    
    [ProtoMember(42, IsRequired = false, Name = "strokeSWidth", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("0.25")]
    public string strokeSWidth
    {
      get => _strokeSWidth;
      set => _strokeSWidth = value;
    }

    private string _strokeMWidth = "0.5";
    
    [ProtoMember(43, IsRequired = false, Name = "strokeMWidth", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("0.5")]
    public string strokeMWidth
    {
      get => _strokeMWidth;
      set => _strokeMWidth = value;
    }

    private string _strokeLWidth = "1";
    
    [ProtoMember(44, IsRequired = false, Name = "strokeLWidth", DataFormat = DataFormat.Default)]
    [System.ComponentModel.DefaultValue("1")]
    public string strokeLWidth
    {
      get => _strokeLWidth;
      set => _strokeLWidth = value;
    }

    /// <summary>
    /// Holds fields this contract does not declare, such as tags above 44 written by a newer
    /// schema. protobuf-net stores them here on read and emits them again on write, so they survive
    /// a round trip through this class.
    /// </summary>
    private IExtension extensionObject;
    /// <summary>
    /// Delegates to Extensible.GetExtensionObject, passing the field by ref so that a store created
    /// on first request is kept for later calls. With createIfMissing false and nothing stored yet,
    /// it returns null.
    /// </summary>
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
}
