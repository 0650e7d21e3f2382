/*
 * Declares the protobuf-net message classes for a saved project. CommonFlatConf is the root record
 * and holds lists of floors, cameras, tour links, roofs and environments, along with scene, sun,
 * camera and display values; SunDateInfo and PProjectSettings hang off it by reference, while PLot
 * and PRoom are further messages, PRoom referring to PLot. Each non-list property is backed by a
 * private field whose initializer matches its DefaultValueAttribute, so a value equal to that
 * default is left out when writing and comes back from the initializer when reading. List getters
 * rebuild an empty list whenever the field is null. Each class keeps unknown wire fields in an
 * extension object, and PLot alone overrides equality, comparing lots by id.
 */
using System.Collections.Generic;

namespace MainScene {
    
    /// <summary>
    /// Root message of a saved project. On the wire each value is identified only by its
    /// ProtoMember number, not by the property name or the Name strings. Renumbering a member makes
    /// data written earlier decode into the wrong member, or into the extension object when no
    /// member claims the number.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"CommonFlatConf")]
    public class CommonFlatConf : global::ProtoBuf.IExtensible {
        
        /// <summary>
        /// protobuf-net calls this parameterless constructor to create the instance it decodes
        /// into. The field initializers have therefore already run before any wire field is
        /// applied, and that is what lets omitted fields keep their defaults.
        /// </summary>
        public CommonFlatConf() {
        }
        
        #region pvrt: floors

        /// <summary>
        /// Starts as an empty list, so a new or freshly decoded object can be iterated or added to
        /// at once.
        /// </summary>
        private List<PFloor> _floors = new List<PFloor>();
        /// <summary>
        /// Repeated field 6 has no DefaultValue. An empty list writes nothing, and protobuf-net
        /// adds each decoded element to the list the getter returns. Deserializing into an object
        /// that already holds floors therefore appends to them instead of replacing them.
        /// </summary>
        [global::ProtoBuf.ProtoMember(6, Name = "floors", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<PFloor> floors {
            get { 
                // The setter accepts null, and this check turns that back into a fresh empty list
                // on the next read, so the getter never hands out null. Example: after floors =
                // null, floors.Count gives 0 rather than throwing. The other list properties in
                // this file follow the same pattern.
                if (_floors == null)
                {
                    _floors = new List<PFloor>();
                }
                return _floors; 
            }
            // Stores the caller's list reference itself, so later changes the caller makes to that
            // list show up here and in anything serialized from this object.
            set { _floors = value; }
        }

        #endregion

        #region pvrt: settings

        /// <summary>
        /// Has no initializer, so it stays null until assigned or decoded. A null reference is
        /// simply not written, which means code reading settings after a load must allow for null.
        /// </summary>
        private PProjectSettings _settings;
        [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"settings", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute(null)]
        public PProjectSettings settings {
            get { return _settings; }
            set { _settings = value; }
        }

        #endregion

        #region pvrt: editedFloorid

        /// <summary>
        /// Tag 9 is a plain varint whose default is 0. A stored 0 is omitted, so a 0 and an absent
        /// field read back the same. A negative value is sign-extended and costs ten bytes on the
        /// wire.
        /// </summary>
        private int _editedFloorid;
        [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"editedFloorid", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValueAttribute(default(int))]
        public int editedFloorid {
            get { return _editedFloorid; }
            set { _editedFloorid = value; }
        }

        #endregion

        #region pvrt: cams

        /// <summary>
        /// Same lazily restored list as floors, under tag 10. Decoded cameras are appended in
        /// stream order.
        /// </summary>
        private List<PCamera> _cams = new List<PCamera>();
        [global::ProtoBuf.ProtoMember(10, Name = "cams", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<PCamera> cams {
            get { 
                if (_cams == null)
                {
                    _cams = new List<PCamera>();
                }
                return _cams; 
            }
            set { _cams = value; }
        }

        #endregion

        #region pvrt: env

        /// <summary>
        /// A single environment under tag 11, kept apart from the environments list under tag 38.
        /// Each is written independently, and nothing in this class keeps the two in step.
        /// </summary>
        private PEnvironment _env;
        [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"env", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute(null)]
        public PEnvironment env {
            get { return _env; }
            set { _env = value; }
        }

        #endregion

        #region pvrt: sunRotation

        /// <summary>
        /// Null by default and not written while null. Readers must check it before use.
        /// </summary>
        private PVector3 _sunRotation;
        [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name=@"sunRotation", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute(null)]
        public PVector3 sunRotation {
            get { return _sunRotation; }
            set { _sunRotation = value; }
        }

        #endregion

        #region pvrt: version

        /// <summary>
        /// The empty string is the default, so an empty version is omitted on write. A null
        /// assigned here is also skipped by the serializer and reads back as the empty initializer
        /// value, not null.
        /// </summary>
        private string _version = "";
        [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name=@"version", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute("")]
        public string version {
            get { return _version; }
            set { _version = value; }
        }

        #endregion

        #region pvrt: tourLinks

        private List<PTourLink> _tourLinks = new List<PTourLink>();
        [global::ProtoBuf.ProtoMember(14, Name = "tourLinks", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<PTourLink> tourLinks {
            get { 
                if (_tourLinks == null)
                {
                    _tourLinks = new List<PTourLink>();
                }
                return _tourLinks; 
            }
            set { _tourLinks = value; }
        }

        #endregion

        #region pvrt: startPanoId

        /// <summary>
        /// Tag 15 with a default of 0. Like editedFloorid, a 0 cannot be told apart from an absent
        /// value after a round trip.
        /// </summary>
        private int _startPanoId;
        [global::ProtoBuf.ProtoMember(15, IsRequired = false, Name=@"startPanoId", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValueAttribute(default(int))]
        public int startPanoId {
            get { return _startPanoId; }
            set { _startPanoId = value; }
        }

        #endregion

        #region pvrt: PNorthDir

        /// <summary>
        /// Another optional string defaulting to empty. The value is stored as given; nothing here
        /// parses or validates it.
        /// </summary>
        private string _PNorthDir = "";
        [global::ProtoBuf.ProtoMember(16, IsRequired = false, Name=@"PNorthDir", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute("")]
        public string PNorthDir {
            get { return _PNorthDir; }
            set { _PNorthDir = value; }
        }

        #endregion

        #region pvrt: roofs

        /// <summary>
        /// Repeated roof entries under tag 17, appended on decode like the other lists.
        /// </summary>
        private List<PRoof> _roofs = new List<PRoof>();
        [global::ProtoBuf.ProtoMember(17, Name = "roofs", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<PRoof> roofs {
            get { 
                if (_roofs == null)
                {
                    _roofs = new List<PRoof>();
                }
                return _roofs; 
            }
            set { _roofs = value; }
        }

        #endregion

        #region pvrt: sunIntensity

        /// <summary>
        /// A nonzero default that matches the DefaultValueAttribute below. A value equal to
        /// 1056964608 is left out when writing and restored from this initializer when reading. If
        /// the initializer and the attribute are ever changed apart, a value equal to the
        /// attribute's number would be dropped on write yet read back as the initializer's number.
        /// </summary>
        private int _sunIntensity = 1056964608;
        [global::ProtoBuf.ProtoMember(18, IsRequired = false, Name=@"sunIntensity", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValueAttribute(1056964608)]
        public int sunIntensity {
            get { return _sunIntensity; }
            set { _sunIntensity = value; }
        }

        #endregion

        #region pvrt: camHeightinWalk

        /// <summary>
        /// Follows the same rule as sunIntensity with its own number: keep this initializer and the
        /// attribute identical, or a value equal to the attribute is silently replaced on the next
        /// load.
        /// </summary>
        private int _camHeightinWalk = 1060301513;
        [global::ProtoBuf.ProtoMember(19, IsRequired = false, Name=@"camHeightinWalk", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValueAttribute(1060301513)]
        public int camHeightinWalk {
            get { return _camHeightinWalk; }
            set { _camHeightinWalk = value; }
        }

        #endregion

        #region pvrt: dateInfo

        /// <summary>
        /// Nested SunDateInfo message, null until assigned or decoded. When it is null, no sun date
        /// is written at all.
        /// </summary>
        private SunDateInfo _dateInfo;
        [global::ProtoBuf.ProtoMember(20, IsRequired = false, Name=@"dateInfo", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute(null)]
        public SunDateInfo dateInfo {
            get { return _dateInfo; }
            set { _dateInfo = value; }
        }

        #endregion

        #region pvrt: projectState

        /// <summary>
        /// Integer state under tag 21, separate from the string projectSState under tag 39. The two
        /// are stored independently.
        /// </summary>
        private int _projectState;
        [global::ProtoBuf.ProtoMember(21, IsRequired = false, Name=@"projectState", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValueAttribute(default(int))]
        public int projectState {
            get { return _projectState; }
            set { _projectState = value; }
        }

        #endregion

        #region pvrt: shownTop

        /// <summary>
        /// This string and the other shown* strings that follow default to empty. An empty value is
        /// omitted on write, and null also reads back as empty.
        /// </summary>
        private string _shownTop = "";
        [global::ProtoBuf.ProtoMember(22, IsRequired = false, Name=@"shownTop", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute("")]
        public string shownTop {
            get { return _shownTop; }
            set { _shownTop = value; }
        }

        #endregion

        #region pvrt: shown3D

        private string _shown3D = "";
        [global::ProtoBuf.ProtoMember(23, IsRequired = false, Name=@"shown3D", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute("")]
        public string shown3D {
            get { return _shown3D; }
            set { _shown3D = value; }
        }

        #endregion

        #region pvrt: shown360

        private string _shown360 = "";
        [global::ProtoBuf.ProtoMember(24, IsRequired = false, Name=@"shown360", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute("")]
        public string shown360 {
            get { return _shown360; }
            set { _shown360 = value; }
        }

        #endregion

        #region pvrt: shownTour

        private string _shownTour = "";
        [global::ProtoBuf.ProtoMember(25, IsRequired = false, Name=@"shownTour", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute("")]
        public string shownTour {
            get { return _shownTour; }
            set { _shownTour = value; }
        }

        #endregion

        #region pvrt: sliceLot

        /// <summary>
        /// Optional string that defaults to empty and is stored without interpretation.
        /// </summary>
        private string _sliceLot = "";
        [global::ProtoBuf.ProtoMember(26, IsRequired = false, Name=@"sliceLot", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute("")]
        public string sliceLot {
            get { return _sliceLot; }
            set { _sliceLot = value; }
        }

        #endregion

        #region pvrt: sliceColor

        /// <summary>
        /// Defaults to the string "3e4852" rather than to empty. The initializer and attribute must
        /// match exactly. An empty string assigned here differs from the default, so it is written
        /// out and survives a round trip.
        /// </summary>
        private string _sliceColor = "3e4852";
        [global::ProtoBuf.ProtoMember(27, IsRequired = false, Name=@"sliceColor", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute("3e4852")]
        public string sliceColor {
            get { return _sliceColor; }
            set { _sliceColor = value; }
        }

        #endregion

        #region pvrt: wSettings

        /// <summary>
        /// Optional nested settings message, null unless set; null is not written.
        /// </summary>
        private PWidgetSettings _wSettings;
        [global::ProtoBuf.ProtoMember(28, IsRequired = false, Name=@"wSettings", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute(null)]
        public PWidgetSettings wSettings {
            get { return _wSettings; }
            set { _wSettings = value; }
        }

        #endregion

        #region pvrt: lastPlanColorScheme

        /// <summary>
        /// Plain varint defaulting to 0; no range is enforced by this class.
        /// </summary>
        private int _lastPlanColorScheme;
        [global::ProtoBuf.ProtoMember(29, IsRequired = false, Name=@"lastPlanColorScheme", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValueAttribute(default(int))]
        public int lastPlanColorScheme {
            get { return _lastPlanColorScheme; }
            set { _lastPlanColorScheme = value; }
        }

        #endregion

        #region pvrt: lastEstimateHash

        /// <summary>
        /// Optional string stored as given; this class does not compute or check it.
        /// </summary>
        private string _lastEstimateHash = "";
        [global::ProtoBuf.ProtoMember(30, IsRequired = false, Name=@"lastEstimateHash", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute("")]
        public string lastEstimateHash {
            get { return _lastEstimateHash; }
            set { _lastEstimateHash = value; }
        }

        #endregion

        #region pvrt: data

        /// <summary>
        /// Free-form string payload under tag 31, opaque to this class.
        /// </summary>
        private string _data = "";
        [global::ProtoBuf.ProtoMember(31, IsRequired = false, Name=@"data", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute("")]
        public string data {
            get { return _data; }
            set { _data = value; }
        }

        #endregion

        #region pvrt: camera2DPosition

        /// <summary>
        /// Null unless assigned. The 2D position, 3D position, 3D target and spaceLimitPosition
        /// vectors are independent messages, and none is derived from another here.
        /// </summary>
        private PVector3 _camera2DPosition;
        [global::ProtoBuf.ProtoMember(32, IsRequired = false, Name=@"camera2DPosition", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute(null)]
        public PVector3 camera2DPosition {
            get { return _camera2DPosition; }
            set { _camera2DPosition = value; }
        }

        #endregion

        #region pvrt: camera2DZoom

        /// <summary>
        /// Integer zoom under tag 33. A 0 is the default and is not written.
        /// </summary>
        private int _camera2DZoom;
        [global::ProtoBuf.ProtoMember(33, IsRequired = false, Name=@"camera2DZoom", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValueAttribute(default(int))]
        public int camera2DZoom {
            get { return _camera2DZoom; }
            set { _camera2DZoom = value; }
        }

        #endregion

        #region pvrt: camera3DPosition

        private PVector3 _camera3DPosition;
        [global::ProtoBuf.ProtoMember(34, IsRequired = false, Name=@"camera3DPosition", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute(null)]
        public PVector3 camera3DPosition {
            get { return _camera3DPosition; }
            set { _camera3DPosition = value; }
        }

        #endregion

        #region pvrt: camera3DTargetPosition

        private PVector3 _camera3DTargetPosition;
        [global::ProtoBuf.ProtoMember(35, IsRequired = false, Name=@"camera3DTargetPosition", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute(null)]
        public PVector3 camera3DTargetPosition {
            get { return _camera3DTargetPosition; }
            set { _camera3DTargetPosition = value; }
        }

        #endregion

        #region pvrt: spaceLimitPosition

        private PVector3 _spaceLimitPosition;
        [global::ProtoBuf.ProtoMember(36, IsRequired = false, Name=@"spaceLimitPosition", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute(null)]
        public PVector3 spaceLimitPosition {
            get { return _spaceLimitPosition; }
            set { _spaceLimitPosition = value; }
        }

        #endregion

        #region pvrt: options

        /// <summary>
        /// Optional string options under tag 37, independent of PRoom.options.
        /// </summary>
        private string _options = "";
        [global::ProtoBuf.ProtoMember(37, IsRequired = false, Name=@"options", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute("")]
        public string options {
            get { return _options; }
            set { _options = value; }
        }

        #endregion

        #region pvrt: environments

        /// <summary>
        /// Repeated environments under tag 38, lazily rebuilt when null and appended on decode.
        /// </summary>
        private List<PEnvironment> _environments = new List<PEnvironment>();
        [global::ProtoBuf.ProtoMember(38, Name = "environments", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<PEnvironment> environments {
            get { 
                if (_environments == null)
                {
                    _environments = new List<PEnvironment>();
                }
                return _environments; 
            }
            set { _environments = value; }
        }

        #endregion

        #region pvrt: projectSState

        /// <summary>
        /// String state under tag 39, unrelated in code to the integer projectState.
        /// </summary>
        private string _projectSState = "";
        [global::ProtoBuf.ProtoMember(39, IsRequired = false, Name=@"projectSState", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute("")]
        public string projectSState {
            get { return _projectSState; }
            set { _projectSState = value; }
        }

        #endregion
        /// <summary>
        /// Holds fields read from the stream whose numbers no member of this class declares. It is
        /// created on demand through the method below, so writing the object back re-emits those
        /// fields instead of losing them.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        /// <summary>
        /// Explicit IExtensible implementation called by protobuf-net. With createIfMissing false
        /// it returns the current extension object, which may be null. With true it creates one and
        /// stores it in extensionObject through the ref argument.
        /// </summary>
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
          => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    }
    
    /// <summary>
    /// Calendar date and time plus a coordinate pair, referenced from CommonFlatConf.dateInfo.
    /// Every part is optional and no range is checked, so a month or day of 0 reaches callers
    /// unchanged.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SunDateInfo")]
    public class SunDateInfo : global::ProtoBuf.IExtensible {
        
        public SunDateInfo() {
        }
        
        #region pvrt: coords

        /// <summary>
        /// Null unless set. A missing coordinate pair is not written and reads back as null.
        /// </summary>
        private PVector2 _coords;
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"coords", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute(null)]
        public PVector2 coords {
            get { return _coords; }
            set { _coords = value; }
        }

        #endregion

        #region pvrt: year

        /// <summary>
        /// This and the other integer parts are plain varints with a default of 0. An hour or
        /// minute of 0, as at midnight, is omitted on write and still reads back as 0.
        /// </summary>
        private int _year;
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"year", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValueAttribute(default(int))]
        public int year {
            get { return _year; }
            set { _year = value; }
        }

        #endregion

        #region pvrt: month

        private int _month;
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"month", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValueAttribute(default(int))]
        public int month {
            get { return _month; }
            set { _month = value; }
        }

        #endregion

        #region pvrt: day

        private int _day;
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"day", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValueAttribute(default(int))]
        public int day {
            get { return _day; }
            set { _day = value; }
        }

        #endregion

        #region pvrt: hour

        private int _hour;
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"hour", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValueAttribute(default(int))]
        public int hour {
            get { return _hour; }
            set { _hour = value; }
        }

        #endregion

        #region pvrt: minute

        private int _minute;
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"minute", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValueAttribute(default(int))]
        public int minute {
            get { return _minute; }
            set { _minute = value; }
        }

        #endregion
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
          => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    }
    
    /// <summary>
    /// Lot reference message. Its identity is the id string alone, as Equals and GetHashCode below
    /// show.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"PLot")]
    public class PLot : global::ProtoBuf.IExtensible {
        
        public PLot() {
        }
        
        #region pvrt: id

        /// <summary>
        /// The only key used by Equals and GetHashCode. Changing id after a PLot has been placed in
        /// a HashSet or used as a dictionary key leaves it stored under its old hash, so lookups
        /// for it no longer find it.
        /// </summary>
        private string _id = "";
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute("")]
        public string id {
            get { return _id; }
            set { _id = value; }
        }

        #endregion

        #region pvrt: categoryID

        /// <summary>
        /// Carried with the lot but ignored by equality. Two lots that differ only here compare
        /// equal.
        /// </summary>
        private string _categoryID = "";
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"categoryID", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute("")]
        public string categoryID {
            get { return _categoryID; }
            set { _categoryID = value; }
        }

        #endregion

        #region pvrt: catalogID

        private string _catalogID = "";
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"catalogID", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute("")]
        public string catalogID {
            get { return _catalogID; }
            set { _catalogID = value; }
        }

        #endregion
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
          => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    
/// <summary>
/// Two lots are equal when their ids match under string.Equals, which is ordinal and
/// case-sensitive; categoryID and catalogID are not compared. Example: lots with id "a1" and
/// catalogs "x" and "y" are equal, while "a1" and "A1" are not. An argument that is not a PLot,
/// including null, gives false.
/// </summary>
public override bool Equals(object res){
			PLot item = res as PLot;
			if (item == null) return false;
			return this.id.Equals(item.id);
		}
		/// <summary>
		/// Agrees with Equals by hashing only id, so equal lots share a bucket. A null id hashes to
		/// 0 rather than throwing.
		/// </summary>
		public override int GetHashCode(){
			return this.id == null ? 0 : this.id.GetHashCode();
		}}
    
    /// <summary>
    /// Per-project preferences message, referenced from CommonFlatConf.settings. Its bools default
    /// to false except snaps, which defaults to true.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"PProjectSettings")]
    public class PProjectSettings : global::ProtoBuf.IExtensible {
        
        public PProjectSettings() {
        }
        
        #region pvrt: projName

        private string _projName = "";
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"projName", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute("")]
        public string projName {
            get { return _projName; }
            set { _projName = value; }
        }

        #endregion

        #region pvrt: autosave

        private bool _autosave;
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"autosave", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute(default(bool))]
        public bool autosave {
            get { return _autosave; }
            set { _autosave = value; }
        }

        #endregion

        #region pvrt: asTimeInterval

        /// <summary>
        /// Integer interval with a default of 0. This class sets no lower bound and attaches no
        /// unit to it.
        /// </summary>
        private int _asTimeInterval;
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"asTimeInterval", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValueAttribute(default(int))]
        public int asTimeInterval {
            get { return _asTimeInterval; }
            set { _asTimeInterval = value; }
        }

        #endregion

        #region pvrt: showHints

        private bool _showHints;
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"showHints", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute(default(bool))]
        public bool showHints {
            get { return _showHints; }
            set { _showHints = value; }
        }

        #endregion

        #region pvrt: showSubstrate

        private bool _showSubstrate;
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"showSubstrate", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute(default(bool))]
        public bool showSubstrate {
            get { return _showSubstrate; }
            set { _showSubstrate = value; }
        }

        #endregion

        #region pvrt: ssao

        private bool _ssao;
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"ssao", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute(default(bool))]
        public bool ssao {
            get { return _ssao; }
            set { _ssao = value; }
        }

        #endregion

        #region pvrt: lastSaveTime

        /// <summary>
        /// Encoded as a 64-bit varint, so the full long range round-trips. The default 0 is omitted
        /// on write.
        /// </summary>
        private long _lastSaveTime;
        [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"lastSaveTime", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValueAttribute(default(long))]
        public long lastSaveTime {
            get { return _lastSaveTime; }
            set { _lastSaveTime = value; }
        }

        #endregion

        #region pvrt: snaps

        /// <summary>
        /// Defaults to true in both the initializer and the attribute. A true value is therefore
        /// omitted and a false value is written. Reading back true for an omitted field depends on
        /// the constructor running before decoding.
        /// </summary>
        private bool _snaps = true;
        [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"snaps", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute(true)]
        public bool snaps {
            get { return _snaps; }
            set { _snaps = value; }
        }

        #endregion
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
          => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    }
    
    /// <summary>
    /// Room message made of integer point ids, surface entries, two optional lots, visibility
    /// flags, descriptive strings and a list of wall plans.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"PRoom")]
    public class PRoom : global::ProtoBuf.IExtensible {
        
        public PRoom() {
        }
        
        #region pvrt: id

        /// <summary>
        /// Integer id under tag 1. Unlike PLot, this class does not override equality, so rooms
        /// compare by reference.
        /// </summary>
        private int _id;
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValueAttribute(default(int))]
        public int id {
            get { return _id; }
            set { _id = value; }
        }

        #endregion

        #region pvrt: pointid

        /// <summary>
        /// Element order is kept through serialization, because repeated protobuf fields preserve
        /// order. The field is not marked IsPacked, so each int is written with its own tag.
        /// Duplicates are stored as given, and nothing here checks that an id refers to an existing
        /// point.
        /// </summary>
        private List<int> _pointid = new List<int>();
        [global::ProtoBuf.ProtoMember(2, Name = "pointid", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public List<int> pointid {
            get { 
                if (_pointid == null)
                {
                    _pointid = new List<int>();
                }
                return _pointid; 
            }
            set { _pointid = value; }
        }

        #endregion

        #region pvrt: colors

        /// <summary>
        /// Repeated surface entries under tag 3, appended on decode like the other lists.
        /// </summary>
        private List<PSurface> _colors = new List<PSurface>();
        [global::ProtoBuf.ProtoMember(3, Name = "colors", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<PSurface> colors {
            get { 
                if (_colors == null)
                {
                    _colors = new List<PSurface>();
                }
                return _colors; 
            }
            set { _colors = value; }
        }

        #endregion

        #region pvrt: plinthLot

        /// <summary>
        /// Null means no lot is assigned. Because PLot compares by id, two rooms can be checked for
        /// the same plinth lot even when they hold different PLot instances.
        /// </summary>
        private PLot _plinthLot;
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"plinthLot", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute(null)]
        public PLot plinthLot {
            get { return _plinthLot; }
            set { _plinthLot = value; }
        }

        #endregion

        #region pvrt: roomType

        /// <summary>
        /// Numeric room type under tag 5, stored separately from the string roomSType under tag 13.
        /// </summary>
        private int _roomType;
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"roomType", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValueAttribute(default(int))]
        public int roomType {
            get { return _roomType; }
            set { _roomType = value; }
        }

        #endregion

        #region pvrt: plinthCeilLot

        private PLot _plinthCeilLot;
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"plinthCeilLot", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute(null)]
        public PLot plinthCeilLot {
            get { return _plinthCeilLot; }
            set { _plinthCeilLot = value; }
        }

        #endregion

        #region pvrt: showCeiling

        /// <summary>
        /// Defaults to true, matching its attribute, so only a false value is written. showFloor
        /// below follows the same rule.
        /// </summary>
        private bool _showCeiling = true;
        [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"showCeiling", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute(true)]
        public bool showCeiling {
            get { return _showCeiling; }
            set { _showCeiling = value; }
        }

        #endregion

        #region pvrt: closeCeil

        private bool _closeCeil;
        [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"closeCeil", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute(default(bool))]
        public bool closeCeil {
            get { return _closeCeil; }
            set { _closeCeil = value; }
        }

        #endregion

        #region pvrt: showFloor

        private bool _showFloor = true;
        [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"showFloor", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute(true)]
        public bool showFloor {
            get { return _showFloor; }
            set { _showFloor = value; }
        }

        #endregion

        #region pvrt: name

        private string _name = "";
        [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"name", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute("")]
        public string name {
            get { return _name; }
            set { _name = value; }
        }

        #endregion

        #region pvrt: showDownCeil

        private bool _showDownCeil;
        [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"showDownCeil", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute(default(bool))]
        public bool showDownCeil {
            get { return _showDownCeil; }
            set { _showDownCeil = value; }
        }

        #endregion

        #region pvrt: wallSurfaceIds

        /// <summary>
        /// Kept as a single string. This class does no splitting or parsing of it.
        /// </summary>
        private string _wallSurfaceIds = "";
        [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name=@"wallSurfaceIds", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute("")]
        public string wallSurfaceIds {
            get { return _wallSurfaceIds; }
            set { _wallSurfaceIds = value; }
        }

        #endregion

        #region pvrt: roomSType

        private string _roomSType = "";
        [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name=@"roomSType", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute("")]
        public string roomSType {
            get { return _roomSType; }
            set { _roomSType = value; }
        }

        #endregion

        #region pvrt: options

        private string _options = "";
        [global::ProtoBuf.ProtoMember(14, IsRequired = false, Name=@"options", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValueAttribute("")]
        public string options {
            get { return _options; }
            set { _options = value; }
        }

        #endregion

        #region pvrt: area

        /// <summary>
        /// Whole-number varint with a default of 0. A room whose area is 0 writes nothing for this
        /// field.
        /// </summary>
        private int _area;
        [global::ProtoBuf.ProtoMember(15, IsRequired = false, Name=@"area", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValueAttribute(default(int))]
        public int area {
            get { return _area; }
            set { _area = value; }
        }

        #endregion

        #region pvrt: wallsPlans

        /// <summary>
        /// Repeated wall plans under tag 16, lazily rebuilt when null and appended on decode.
        /// </summary>
        private List<PWallPlan> _wallsPlans = new List<PWallPlan>();
        [global::ProtoBuf.ProtoMember(16, Name = "wallsPlans", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<PWallPlan> wallsPlans {
            get { 
                if (_wallsPlans == null)
                {
                    _wallsPlans = new List<PWallPlan>();
                }
                return _wallsPlans; 
            }
            set { _wallsPlans = value; }
        }

        #endregion
        /// <summary>
        /// Same unknown-field store as in CommonFlatConf, created on demand through the interface
        /// method below.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
          => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    }
    
}

#pragma warning restore CS1591, CS0612, CS3021
