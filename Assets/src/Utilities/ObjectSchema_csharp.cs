/*
 * Defines protobuf-net message contracts for points, walls, windows, doors, furniture and light
 * sources, so these records can be written to and read from protocol buffer bytes. Each class
 * pairs a private backing field with a public property. The ProtoMember tag on that property, not
 * its place in the source, decides where the value sits on the wire. Nested PVector3, PVector2,
 * PLot, PSurface, PSubFurn and PWallPlan values travel as embedded messages. Optional members
 * carry a DefaultValue that matches their field initializer, so a value equal to it is left out
 * when writing and comes back from the initializer when reading. List getters rebuild a null list,
 * and each class keeps an extension store for fields it does not declare.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
namespace MainScene
{
	/// <summary>
	/// Message with an integer id, an optional PVector3 position and an integer height. pos stays
	/// null unless it is set or read from the stream, so readers must check it before use.
	/// </summary>
	[Serializable()]
	[ProtoContract(Name="PPoint")]
	public class PPoint : ProtoBuf.IExtensible
	{
		/// <summary>
		/// Stays 0 when the stream carries no id, because an id of 0 matches the default and is
		/// never written.
		/// </summary>
		private int _id ;
		/// <summary>
		/// TwosComplement writes the int as a plain varint. A value of 5 takes one byte, while -1
		/// takes ten, since negative values are sign-extended to 64 bits.
		/// </summary>
		[ProtoMember(1, IsRequired = false, Name="id", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int id
		{
			get { return _id; }
			set { _id = value; }
		}
		private PVector3 _pos ;
		/// <summary>
		/// DataFormat.Default on a class-typed member makes PVector3 a length-prefixed nested
		/// message. A null pos writes nothing at all.
		/// </summary>
		[ProtoMember(2, IsRequired = false, Name="pos", DataFormat = DataFormat.Default)]
		[DefaultValue(null)]
		public PVector3 pos
		{
			get { return _pos; }
			set { _pos = value; }
		}
		private int _height ;
		[ProtoMember(3, IsRequired = false, Name="height", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int height
		{
			get { return _height; }
			set { _height = value; }
		}
		/// <summary>
		/// Holds fields read from the stream whose tags no member here claims, so they can be
		/// written back out instead of being dropped.
		/// </summary>
		private IExtension extensionObject;
		/// <summary>
		/// protobuf-net calls this explicit interface method to reach that store.
		/// Extensible.GetExtensionObject creates the store only when createIfMissing is true;
		/// otherwise it returns whatever the field holds, which may be null.
		/// </summary>
		IExtension ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}

	/// <summary>
	/// Wall record. Its two end points are plain int references rather than nested points, followed
	/// by vectors, flags, an optional PLot, and lists of windows, doors, surfaces and PWallPlan
	/// entries.
	/// </summary>
	[Serializable()]
	[ProtoContract(Name="PWall")]
	public class PWall : ProtoBuf.IExtensible
	{
		private int _id ;
		[ProtoMember(1, IsRequired = false, Name="id", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int id
		{
			get { return _id; }
			set { _id = value; }
		}
		/// <summary>
		/// pointStart and pointEnd are ints, not PPoint messages. Nothing in this class turns them
		/// into positions.
		/// </summary>
		private int _pointStart ;
		[ProtoMember(2, IsRequired = false, Name="pointStart", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int pointStart
		{
			get { return _pointStart; }
			set { _pointStart = value; }
		}
		private int _pointEnd ;
		[ProtoMember(3, IsRequired = false, Name="pointEnd", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int pointEnd
		{
			get { return _pointEnd; }
			set { _pointEnd = value; }
		}
		private int _width ;
		[ProtoMember(4, IsRequired = false, Name="width", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int width
		{
			get { return _width; }
			set { _width = value; }
		}
		private int _height ;
		[ProtoMember(5, IsRequired = false, Name="height", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int height
		{
			get { return _height; }
			set { _height = value; }
		}
		private int _type ;
		[ProtoMember(6, IsRequired = false, Name="type", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int type
		{
			get { return _type; }
			set { _type = value; }
		}
		/// <summary>
		/// splinePoint, startShift and endShift are each separate optional nested PVector3
		/// messages. Each one is null when absent from the stream, independent of the others.
		/// </summary>
		private PVector3 _splinePoint ;
		[ProtoMember(7, IsRequired = false, Name="splinePoint", DataFormat = DataFormat.Default)]
		[DefaultValue(null)]
		public PVector3 splinePoint
		{
			get { return _splinePoint; }
			set { _splinePoint = value; }
		}
		private PVector3 _startShift ;
		[ProtoMember(8, IsRequired = false, Name="startShift", DataFormat = DataFormat.Default)]
		[DefaultValue(null)]
		public PVector3 startShift
		{
			get { return _startShift; }
			set { _startShift = value; }
		}
		private PVector3 _endShift ;
		[ProtoMember(9, IsRequired = false, Name="endShift", DataFormat = DataFormat.Default)]
		[DefaultValue(null)]
		public PVector3 endShift
		{
			get { return _endShift; }
			set { _endShift = value; }
		}
		/// <summary>
		/// A bool is written as a one-byte varint, 0 or 1. false equals the default and is skipped,
		/// so only a curved wall adds bytes for tag 10.
		/// </summary>
		private bool _curve ;
		[ProtoMember(10, IsRequired = false, Name="curve", DataFormat = DataFormat.Default)]
		[DefaultValue(default(bool))]
		public bool curve
		{
			get { return _curve; }
			set { _curve = value; }
		}
		private bool _dont_cut ;
		/// <summary>
		/// Tag 15 is declared between tags 10 and 11. protobuf-net matches fields by tag, so
		/// declarations can be reordered freely, but changing a tag number would make existing data
		/// land in the wrong member.
		/// </summary>
		[ProtoMember(15, IsRequired = false, Name="dont_cut", DataFormat = DataFormat.Default)]
		[DefaultValue(default(bool))]
		public bool dont_cut
		{
			get { return _dont_cut; }
			set { _dont_cut = value; }
		}
		/// <summary>
		/// Optional nested PLot message under tag 11. It is null on a wall read from data that
		/// lacks it.
		/// </summary>
		private PLot _lot ;
		[ProtoMember(11, IsRequired = false, Name="lot", DataFormat = DataFormat.Default)]
		[DefaultValue(null)]
		public PLot lot
		{
			get { return _lot; }
			set { _lot = value; }
		}
		/// <summary>
		/// Initialized so a new wall can be filled at once. On reading, protobuf-net adds each
		/// repeated tag 12 entry to this list.
		/// </summary>
		private List<PWindow> _windows = new List<PWindow>();
		/// <summary>
		/// Repeated members carry no DefaultValue. An empty list writes no bytes and reads back as
		/// the empty list from the initializer.
		/// </summary>
		[ProtoMember(12, Name="windows", DataFormat = DataFormat.Default)]
		public List<PWindow> windows
		{
			// If null was assigned through the setter, the next get replaces it with a new empty
			// list. Callers and the serializer therefore never see null here.
			get { if (_windows == null) {
				_windows = new List<PWindow>();
			}
			return _windows; }
			set { _windows = value; }
		}
		private List<PDoor> _doors = new List<PDoor>();
		[ProtoMember(13, Name="doors", DataFormat = DataFormat.Default)]
		public List<PDoor> doors
		{
			get { if (_doors == null) {
				_doors = new List<PDoor>();
			}
			return _doors; }
			set { _doors = value; }
		}
		/// <summary>
		/// colors holds PSurface messages. The same member name appears on windows, doors,
		/// furniture and light sources under different tags.
		/// </summary>
		private List<PSurface> _colors = new List<PSurface>();
		[ProtoMember(14, Name="colors", DataFormat = DataFormat.Default)]
		public List<PSurface> colors
		{
			get { if (_colors == null) {
				_colors = new List<PSurface>();
			}
			return _colors; }
			set { _colors = value; }
		}
		/// <summary>
		/// Tags 16 and 17 follow tag 15 from dont_cut. Any new member needs a tag not already used
		/// in this class.
		/// </summary>
		private bool _buildtoroof ;
		[ProtoMember(16, IsRequired = false, Name="buildtoroof", DataFormat = DataFormat.Default)]
		[DefaultValue(default(bool))]
		public bool buildtoroof
		{
			get { return _buildtoroof; }
			set { _buildtoroof = value; }
		}
		private bool _unlinkable ;
		[ProtoMember(17, IsRequired = false, Name="unlinkable", DataFormat = DataFormat.Default)]
		[DefaultValue(default(bool))]
		public bool unlinkable
		{
			get { return _unlinkable; }
			set { _unlinkable = value; }
		}
		/// <summary>
		/// Starts as "" to match DefaultValue(""). An empty name is omitted when writing and reads
		/// back as "" from this initializer rather than as null.
		/// </summary>
		private string _namePart1 = "";
		[ProtoMember(18, IsRequired = false, Name="namePart1", DataFormat = DataFormat.Default)]
		[DefaultValue("")]
		public string namePart1
		{
			get { return _namePart1; }
			set { _namePart1 = value; }
		}
		private string _namePart2 = "";
		[ProtoMember(19, IsRequired = false, Name="namePart2", DataFormat = DataFormat.Default)]
		[DefaultValue("")]
		public string namePart2
		{
			get { return _namePart2; }
			set { _namePart2 = value; }
		}
		/// <summary>
		/// options is a free string that is stored as-is. This class neither parses nor checks it.
		/// </summary>
		private string _options = "";
		[ProtoMember(20, IsRequired = false, Name="options", DataFormat = DataFormat.Default)]
		[DefaultValue("")]
		public string options
		{
			get { return _options; }
			set { _options = value; }
		}
		/// <summary>
		/// The initializer and DefaultValue are both true, so only false is written for tag 21. If
		/// the initializer alone were changed, a stored true would read back as the new initializer
		/// value.
		/// </summary>
		private bool _includeToPlan = true;
		[ProtoMember(21, IsRequired = false, Name="includeToPlan", DataFormat = DataFormat.Default)]
		[DefaultValue(true)]
		public bool includeToPlan
		{
			get { return _includeToPlan; }
			set { _includeToPlan = value; }
		}
		/// <summary>
		/// Same lazily rebuilt list pattern as windows, under tag 22.
		/// </summary>
		private List<PWallPlan> _wallsPlans = new List<PWallPlan>();
		[ProtoMember(22, Name="wallsPlans", DataFormat = DataFormat.Default)]
		public List<PWallPlan> wallsPlans
		{
			get { if (_wallsPlans == null) {
				_wallsPlans = new List<PWallPlan>();
			}
			return _wallsPlans; }
			set { _wallsPlans = value; }
		}
		/// <summary>
		/// Per-instance store for unknown fields, as in PPoint.
		/// </summary>
		private IExtension extensionObject;
		IExtension ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}

	/// <summary>
	/// Opening record with string lotid and catid, an int startPointDist, width and height,
	/// over_floor, a list of PSurface colors, options, an id and two flags.
	/// </summary>
	[Serializable()]
	[ProtoContract(Name="PWindow")]
	public class PWindow : ProtoBuf.IExtensible
	{
		/// <summary>
		/// lotid and catid are strings, while id under tag 9 is an int. The three are independent
		/// fields.
		/// </summary>
		private string _lotid = "";
		[ProtoMember(1, IsRequired = false, Name="lotid", DataFormat = DataFormat.Default)]
		[DefaultValue("")]
		public string lotid
		{
			get { return _lotid; }
			set { _lotid = value; }
		}
		private string _catid = "";
		[ProtoMember(2, IsRequired = false, Name="catid", DataFormat = DataFormat.Default)]
		[DefaultValue("")]
		public string catid
		{
			get { return _catid; }
			set { _catid = value; }
		}
		private int _startPointDist ;
		[ProtoMember(3, IsRequired = false, Name="startPointDist", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int startPointDist
		{
			get { return _startPointDist; }
			set { _startPointDist = value; }
		}
		private int _height ;
		[ProtoMember(4, IsRequired = false, Name="height", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int height
		{
			get { return _height; }
			set { _height = value; }
		}
		private int _width ;
		[ProtoMember(5, IsRequired = false, Name="width", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int width
		{
			get { return _width; }
			set { _width = value; }
		}
		/// <summary>
		/// over_floor is tag 6 here but tag 8 in PDoor. Window bytes read as a door would put this
		/// value into open_type.
		/// </summary>
		private int _over_floor ;
		[ProtoMember(6, IsRequired = false, Name="over_floor", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int over_floor
		{
			get { return _over_floor; }
			set { _over_floor = value; }
		}
		private List<PSurface> _colors = new List<PSurface>();
		[ProtoMember(7, Name="colors", DataFormat = DataFormat.Default)]
		public List<PSurface> colors
		{
			get { if (_colors == null) {
				_colors = new List<PSurface>();
			}
			return _colors; }
			set { _colors = value; }
		}
		private string _options = "";
		[ProtoMember(8, IsRequired = false, Name="options", DataFormat = DataFormat.Default)]
		[DefaultValue("")]
		public string options
		{
			get { return _options; }
			set { _options = value; }
		}
		private int _id ;
		[ProtoMember(9, IsRequired = false, Name="id", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int id
		{
			get { return _id; }
			set { _id = value; }
		}
		/// <summary>
		/// false is the default, so a window that is not mirrored writes nothing for tag 10.
		/// </summary>
		private bool _mirrored ;
		[ProtoMember(10, IsRequired = false, Name="mirrored", DataFormat = DataFormat.Default)]
		[DefaultValue(default(bool))]
		public bool mirrored
		{
			get { return _mirrored; }
			set { _mirrored = value; }
		}
		/// <summary>
		/// shiftOnWall is a signed int. A negative shift costs ten bytes under TwosComplement.
		/// </summary>
		private int _shiftOnWall ;
		[ProtoMember(11, IsRequired = false, Name="shiftOnWall", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int shiftOnWall
		{
			get { return _shiftOnWall; }
			set { _shiftOnWall = value; }
		}
		/// <summary>
		/// The default is false here, so only true is written. PDoor defaults the same name to
		/// true, so the two types omit opposite values.
		/// </summary>
		private bool _doState ;
		[ProtoMember(12, IsRequired = false, Name="doState", DataFormat = DataFormat.Default)]
		[DefaultValue(default(bool))]
		public bool doState
		{
			get { return _doState; }
			set { _doState = value; }
		}
		private IExtension extensionObject;
		IExtension ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}

	/// <summary>
	/// Door record that matches PWindow through tag 5. After that, open_type takes tag 6 and
	/// over_floor, doState, options and id move to tags 8 to 11.
	/// </summary>
	[Serializable()]
	[ProtoContract(Name="PDoor")]
	public class PDoor : ProtoBuf.IExtensible
	{
		private string _lotid = "";
		[ProtoMember(1, IsRequired = false, Name="lotid", DataFormat = DataFormat.Default)]
		[DefaultValue("")]
		public string lotid
		{
			get { return _lotid; }
			set { _lotid = value; }
		}
		private string _catid = "";
		[ProtoMember(2, IsRequired = false, Name="catid", DataFormat = DataFormat.Default)]
		[DefaultValue("")]
		public string catid
		{
			get { return _catid; }
			set { _catid = value; }
		}
		private int _startPointDist ;
		[ProtoMember(3, IsRequired = false, Name="startPointDist", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int startPointDist
		{
			get { return _startPointDist; }
			set { _startPointDist = value; }
		}
		private int _height ;
		[ProtoMember(4, IsRequired = false, Name="height", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int height
		{
			get { return _height; }
			set { _height = value; }
		}
		private int _width ;
		[ProtoMember(5, IsRequired = false, Name="width", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int width
		{
			get { return _width; }
			set { _width = value; }
		}
		/// <summary>
		/// open_type is a plain int. The contract places no limit on its range.
		/// </summary>
		private int _open_type ;
		[ProtoMember(6, IsRequired = false, Name="open_type", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int open_type
		{
			get { return _open_type; }
			set { _open_type = value; }
		}
		private List<PSurface> _colors = new List<PSurface>();
		[ProtoMember(7, Name="colors", DataFormat = DataFormat.Default)]
		public List<PSurface> colors
		{
			get { if (_colors == null) {
				_colors = new List<PSurface>();
			}
			return _colors; }
			set { _colors = value; }
		}
		private int _over_floor ;
		[ProtoMember(8, IsRequired = false, Name="over_floor", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int over_floor
		{
			get { return _over_floor; }
			set { _over_floor = value; }
		}
		/// <summary>
		/// A door with doState true writes nothing for tag 9. A stream without tag 9 reads back
		/// true from this initializer, not false.
		/// </summary>
		private bool _doState = true;
		[ProtoMember(9, IsRequired = false, Name="doState", DataFormat = DataFormat.Default)]
		[DefaultValue(true)]
		public bool doState
		{
			get { return _doState; }
			set { _doState = value; }
		}
		private string _options = "";
		[ProtoMember(10, IsRequired = false, Name="options", DataFormat = DataFormat.Default)]
		[DefaultValue("")]
		public string options
		{
			get { return _options; }
			set { _options = value; }
		}
		private int _id ;
		[ProtoMember(11, IsRequired = false, Name="id", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int id
		{
			get { return _id; }
			set { _id = value; }
		}
		private IExtension extensionObject;
		IExtension ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}

	/// <summary>
	/// Placed object with three string ids, optional position, rotation and size vectors, an
	/// overFloor int, lists of surfaces and PSubFurn parts, flags, a room id and an int id.
	/// </summary>
	[Serializable()]
	[ProtoContract(Name="PFurniture")]
	public class PFurniture : ProtoBuf.IExtensible
	{
		private string _lotid = "";
		[ProtoMember(1, IsRequired = false, Name="lotid", DataFormat = DataFormat.Default)]
		[DefaultValue("")]
		public string lotid
		{
			get { return _lotid; }
			set { _lotid = value; }
		}
		private string _catid = "";
		[ProtoMember(2, IsRequired = false, Name="catid", DataFormat = DataFormat.Default)]
		[DefaultValue("")]
		public string catid
		{
			get { return _catid; }
			set { _catid = value; }
		}
		/// <summary>
		/// categoryid is a third string beside lotid and catid. Each one is omitted when empty.
		/// </summary>
		private string _categoryid = "";
		[ProtoMember(3, IsRequired = false, Name="categoryid", DataFormat = DataFormat.Default)]
		[DefaultValue("")]
		public string categoryid
		{
			get { return _categoryid; }
			set { _categoryid = value; }
		}
		private PVector3 _pos ;
		[ProtoMember(4, IsRequired = false, Name="pos", DataFormat = DataFormat.Default)]
		[DefaultValue(null)]
		public PVector3 pos
		{
			get { return _pos; }
			set { _pos = value; }
		}
		/// <summary>
		/// rot and size are separate nested PVector3 messages. Either may be null after reading,
		/// independent of pos.
		/// </summary>
		private PVector3 _rot ;
		[ProtoMember(5, IsRequired = false, Name="rot", DataFormat = DataFormat.Default)]
		[DefaultValue(null)]
		public PVector3 rot
		{
			get { return _rot; }
			set { _rot = value; }
		}
		private PVector3 _size ;
		[ProtoMember(6, IsRequired = false, Name="size", DataFormat = DataFormat.Default)]
		[DefaultValue(null)]
		public PVector3 size
		{
			get { return _size; }
			set { _size = value; }
		}
		/// <summary>
		/// No member of this class uses tag 7. A tag 7 field in incoming data ends up in the
		/// extension object rather than in a property.
		/// </summary>
		private int _overFloor ;
		[ProtoMember(8, IsRequired = false, Name="overFloor", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int overFloor
		{
			get { return _overFloor; }
			set { _overFloor = value; }
		}
		private List<PSurface> _colors = new List<PSurface>();
		[ProtoMember(9, Name="colors", DataFormat = DataFormat.Default)]
		public List<PSurface> colors
		{
			get { if (_colors == null) {
				_colors = new List<PSurface>();
			}
			return _colors; }
			set { _colors = value; }
		}
		/// <summary>
		/// Each PSubFurn entry is its own repeated tag 10 nested message, appended in stream order
		/// when read.
		/// </summary>
		private List<PSubFurn> _subfurnitures = new List<PSubFurn>();
		[ProtoMember(10, Name="subfurnitures", DataFormat = DataFormat.Default)]
		public List<PSubFurn> subfurnitures
		{
			get { if (_subfurnitures == null) {
				_subfurnitures = new List<PSubFurn>();
			}
			return _subfurnitures; }
			set { _subfurnitures = value; }
		}
		private bool _doState ;
		[ProtoMember(11, IsRequired = false, Name="doState", DataFormat = DataFormat.Default)]
		[DefaultValue(default(bool))]
		public bool doState
		{
			get { return _doState; }
			set { _doState = value; }
		}
		private string _options = "";
		[ProtoMember(12, IsRequired = false, Name="options", DataFormat = DataFormat.Default)]
		[DefaultValue("")]
		public string options
		{
			get { return _options; }
			set { _options = value; }
		}
		private bool _mirrored ;
		[ProtoMember(13, IsRequired = false, Name="mirrored", DataFormat = DataFormat.Default)]
		[DefaultValue(default(bool))]
		public bool mirrored
		{
			get { return _mirrored; }
			set { _mirrored = value; }
		}
		/// <summary>
		/// As with walls, only false is written for tag 14, because true is both the initializer
		/// and the DefaultValue.
		/// </summary>
		private bool _includeToPlan = true;
		[ProtoMember(14, IsRequired = false, Name="includeToPlan", DataFormat = DataFormat.Default)]
		[DefaultValue(true)]
		public bool includeToPlan
		{
			get { return _includeToPlan; }
			set { _includeToPlan = value; }
		}
		/// <summary>
		/// A roomId of 0 is never written, so a stored 0 and a missing value read back the same.
		/// </summary>
		private int _roomId ;
		[ProtoMember(15, IsRequired = false, Name="roomId", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int roomId
		{
			get { return _roomId; }
			set { _roomId = value; }
		}
		/// <summary>
		/// id uses tag 16 here, while PLightSource puts id at tag 1. Tags are numbered per class.
		/// </summary>
		private int _id ;
		[ProtoMember(16, IsRequired = false, Name="id", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int id
		{
			get { return _id; }
			set { _id = value; }
		}
		private IExtension extensionObject;
		IExtension ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}

	/// <summary>
	/// Light record with an int id, a string lotid, optional position and rotation, a two-component
	/// size, overFloor, surfaces, options, a plan flag and a room id.
	/// </summary>
	[Serializable()]
	[ProtoContract(Name="PLightSource")]
	public class PLightSource : ProtoBuf.IExtensible
	{
		private int _id ;
		[ProtoMember(1, IsRequired = false, Name="id", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int id
		{
			get { return _id; }
			set { _id = value; }
		}
		private string _lotid = "";
		[ProtoMember(2, IsRequired = false, Name="lotid", DataFormat = DataFormat.Default)]
		[DefaultValue("")]
		public string lotid
		{
			get { return _lotid; }
			set { _lotid = value; }
		}
		private PVector3 _pos ;
		[ProtoMember(3, IsRequired = false, Name="pos", DataFormat = DataFormat.Default)]
		[DefaultValue(null)]
		public PVector3 pos
		{
			get { return _pos; }
			set { _pos = value; }
		}
		private PVector3 _rot ;
		[ProtoMember(4, IsRequired = false, Name="rot", DataFormat = DataFormat.Default)]
		[DefaultValue(null)]
		public PVector3 rot
		{
			get { return _rot; }
			set { _rot = value; }
		}
		/// <summary>
		/// size is a PVector2 message, unlike the PVector3 size in PFurniture. Its bytes therefore
		/// have a different nested layout.
		/// </summary>
		private PVector2 _size ;
		[ProtoMember(5, IsRequired = false, Name="size", DataFormat = DataFormat.Default)]
		[DefaultValue(null)]
		public PVector2 size
		{
			get { return _size; }
			set { _size = value; }
		}
		/// <summary>
		/// A negative overFloor costs ten bytes under TwosComplement, like any other negative int
		/// here.
		/// </summary>
		private int _overFloor ;
		[ProtoMember(6, IsRequired = false, Name="overFloor", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int overFloor
		{
			get { return _overFloor; }
			set { _overFloor = value; }
		}
		private List<PSurface> _colors = new List<PSurface>();
		[ProtoMember(7, Name="colors", DataFormat = DataFormat.Default)]
		public List<PSurface> colors
		{
			get { if (_colors == null) {
				_colors = new List<PSurface>();
			}
			return _colors; }
			set { _colors = value; }
		}
		private string _options = "";
		[ProtoMember(8, IsRequired = false, Name="options", DataFormat = DataFormat.Default)]
		[DefaultValue("")]
		public string options
		{
			get { return _options; }
			set { _options = value; }
		}
		/// <summary>
		/// true is omitted on the wire. A light read from data without tag 9 comes back included
		/// through the initializer.
		/// </summary>
		private bool _includeToPlan = true;
		[ProtoMember(9, IsRequired = false, Name="includeToPlan", DataFormat = DataFormat.Default)]
		[DefaultValue(true)]
		public bool includeToPlan
		{
			get { return _includeToPlan; }
			set { _includeToPlan = value; }
		}
		/// <summary>
		/// roomId 0 is the default and is never written.
		/// </summary>
		private int _roomId ;
		[ProtoMember(10, IsRequired = false, Name="roomId", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int roomId
		{
			get { return _roomId; }
			set { _roomId = value; }
		}
		/// <summary>
		/// Extension store for unknown tags, which lets a light round-trip fields this class does
		/// not declare.
		/// </summary>
		private IExtension extensionObject;
		IExtension ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
