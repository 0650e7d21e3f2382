/*
 * Describes one floor as a protobuf-net message. Its scalar settings sit next to many repeated
 * child messages that make up the floor's contents, and next to several optional single
 * sub-messages. Each property is bound to a fixed tag, and tags 1 to 29 are all taken, so a new
 * member needs tag 30 or higher. List getters replace a null with an empty list, which gives the
 * deserializer a list to append decoded items to. Fields with undeclared tags are kept in the
 * extension object.
 */
using System;
using ProtoBuf;
using System.ComponentModel;
using System.Collections.Generic;

namespace MainScene {
    [Serializable, ProtoContract(Name = @"PFloor")]
    public class PFloor : IExtensible {
        private int _id;
        /// <summary>
        /// Tag 1; an id of 0 equals the DefaultValue and is not written, so a floor with id 0 and
        /// one whose input lacks tag 1 read back the same.
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name = @"id", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
        public int id {
            get { return _id; }
            set { _id = value; }
        }

        private List<PPoint> _points = new List<PPoint>();
        /// <summary>
        /// Repeated tag 2 without DefaultValue: an empty list produces no bytes, and reading
        /// appends each decoded PPoint to the list the getter returns, in wire order.
        /// </summary>
        [ProtoMember(2, Name = @"points", DataFormat = DataFormat.Default)]
        public List<PPoint> points {
            // Turns a null assigned through the setter into a fresh empty list, so this getter
            // never returns null; the other list properties below use the same pattern.
            get { 
                if (_points == null) {
                    _points = new List<PPoint>();
                }
                return _points; 
            }
            // The setter stores the caller's list instance itself, so later changes made through
            // that reference show up in this floor and are serialized with it.
            set { _points = value; }
        }

        private List<PWall> _walls = new List<PWall>();
        [ProtoMember(3, Name = @"walls", DataFormat = DataFormat.Default)]
        public List<PWall> walls {
            get { 
                if (_walls == null) {
                    _walls = new List<PWall>();
                }
                return _walls; 
            }
            set { _walls = value; }
        }

        /// <summary>
        /// Unlike ids, the furniture items are whole nested messages, each written as a
        /// length-prefixed entry under tag 4.
        /// </summary>
        private List<PFurniture> _furn = new List<PFurniture>();
        [ProtoMember(4, Name = @"furn", DataFormat = DataFormat.Default)]
        public List<PFurniture> furn {
            get { 
                if (_furn == null) {
                    _furn = new List<PFurniture>();
                }
                return _furn; 
            }
            set { _furn = value; }
        }

        private List<PLabel> _labels = new List<PLabel>();
        [ProtoMember(5, Name = @"labels", DataFormat = DataFormat.Default)]
        public List<PLabel> labels {
            get { 
                if (_labels == null) {
                    _labels = new List<PLabel>();
                }
                return _labels; 
            }
            set { _labels = value; }
        }

        private List<PRoom> _rooms = new List<PRoom>();
        [ProtoMember(6, Name = @"rooms", DataFormat = DataFormat.Default)]
        public List<PRoom> rooms {
            get { 
                if (_rooms == null) {
                    _rooms = new List<PRoom>();
                }
                return _rooms; 
            }
            set { _rooms = value; }
        }

        private PSubstrate _substrate = default(PSubstrate);
        /// <summary>
        /// Optional single message; when substrate is null nothing is written for tag 7, and input
        /// without that tag leaves it null.
        /// </summary>
        [ProtoMember(7, IsRequired = false, Name = @"substrate", DataFormat = DataFormat.Default), DefaultValue(null)]
        public PSubstrate substrate {
            get { return _substrate; }
            set { _substrate = value; }
        }

        private int _height;
        [ProtoMember(8, IsRequired = false, Name = @"height", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
        public int height {
            get { return _height; }
            set { _height = value; }
        }

        private List<PSSize> _sizes = new List<PSSize>();
        [ProtoMember(9, Name = @"sizes", DataFormat = DataFormat.Default)]
        public List<PSSize> sizes {
            get { 
                if (_sizes == null) {
                    _sizes = new List<PSSize>();
                }
                return _sizes; 
            }
            set { _sizes = value; }
        }

        /// <summary>
        /// Optional tag 10; stays at default(PLot) when the input omits it, so readers must handle
        /// the unset value.
        /// </summary>
        private PLot _sizeLot = default(PLot);
        [ProtoMember(10, IsRequired = false, Name = @"sizeLot", DataFormat = DataFormat.Default), DefaultValue(null)]
        public PLot sizeLot {
            get { return _sizeLot; }
            set { _sizeLot = value; }
        }

        /// <summary>
        /// Optional tag 11, handled like substrate and sizeLot: it remains unset unless the input
        /// contains the tag.
        /// </summary>
        private POutWalls _outWalls = default(POutWalls);
        [ProtoMember(11, IsRequired = false, Name = @"outWalls", DataFormat = DataFormat.Default), DefaultValue(null)]
        public POutWalls outWalls {
            get { return _outWalls; }
            set { _outWalls = value; }
        }

        /// <summary>
        /// Tag 14 although it follows tag 11 in the source: protobuf-net matches fields by tag
        /// number, not declaration order, so moving members is harmless but changing a tag number
        /// breaks data already stored.
        /// </summary>
        private List<PContour> _contours = new List<PContour>();
        [ProtoMember(14, Name = @"contours", DataFormat = DataFormat.Default)]
        public List<PContour> contours {
            get { 
                if (_contours == null) {
                    _contours = new List<PContour>();
                }
                return _contours; 
            }
            set { _contours = value; }
        }

        private List<PAdvancedContour> _advContours = new List<PAdvancedContour>();
        [ProtoMember(15, Name = @"advContours", DataFormat = DataFormat.Default)]
        public List<PAdvancedContour> advContours {
            get { 
                if (_advContours == null) {
                    _advContours = new List<PAdvancedContour>();
                }
                return _advContours; 
            }
            set { _advContours = value; }
        }

        private string _name = @"";
        [ProtoMember(16, IsRequired = false, Name = @"name", DataFormat = DataFormat.Default), DefaultValue(@"")]
        public string name {
            get { return _name; }
            set { _name = value; }
        }

        private List<PRoof> _roofs = new List<PRoof>();
        [ProtoMember(17, Name = @"roofs", DataFormat = DataFormat.Default)]
        public List<PRoof> roofs {
            get { 
                if (_roofs == null) {
                    _roofs = new List<PRoof>();
                }
                return _roofs; 
            }
            set { _roofs = value; }
        }

        /// <summary>
        /// Tags 12 and 13 are declared here, after tag 17, under the same tag rule; both start-walk
        /// values stay unset when the input omits them.
        /// </summary>
        private PVector3 _startWalkPosition = default(PVector3);
        [ProtoMember(12, IsRequired = false, Name = @"startWalkPosition", DataFormat = DataFormat.Default), DefaultValue(null)]
        public PVector3 startWalkPosition {
            get { return _startWalkPosition; }
            set { _startWalkPosition = value; }
        }

        private PVector3 _startWalkRotation = default(PVector3);
        [ProtoMember(13, IsRequired = false, Name = @"startWalkRotation", DataFormat = DataFormat.Default), DefaultValue(null)]
        public PVector3 startWalkRotation {
            get { return _startWalkRotation; }
            set { _startWalkRotation = value; }
        }

        /// <summary>
        /// A single string field that this class does not parse; an empty value equals the
        /// DefaultValue and is skipped on write.
        /// </summary>
        private string _walkLitePoints = @"";
        [ProtoMember(18, IsRequired = false, Name = @"walkLitePoints", DataFormat = DataFormat.Default), DefaultValue(@"")]
        public string walkLitePoints {
            get { return _walkLitePoints; }
            set { _walkLitePoints = value; }
        }

        private List<PGroup> _groups = new List<PGroup>();
        [ProtoMember(19, Name = @"groups", DataFormat = DataFormat.Default)]
        public List<PGroup> groups {
            get { 
                if (_groups == null) {
                    _groups = new List<PGroup>();
                }
                return _groups; 
            }
            set { _groups = value; }
        }

        private int _floorThickness;
        /// <summary>
        /// Encoded as a varint like the other TwosComplement ints, so a negative thickness takes
        /// ten bytes; zero is not written and is also what absent input yields.
        /// </summary>
        [ProtoMember(20, IsRequired = false, Name = @"floorThickness", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
        public int floorThickness {
            get { return _floorThickness; }
            set { _floorThickness = value; }
        }

        private string _options = @"";
        /// <summary>
        /// Stored exactly as given, with no parsing by this class; empty is the DefaultValue and is
        /// not written.
        /// </summary>
        [ProtoMember(21, IsRequired = false, Name = @"options", DataFormat = DataFormat.Default), DefaultValue(@"")]
        public string options {
            get { return _options; }
            set { _options = value; }
        }

        private List<PLightSource> _lightSources = new List<PLightSource>();
        [ProtoMember(22, Name = @"lightSources", DataFormat = DataFormat.Default)]
        public List<PLightSource> lightSources {
            get { 
                if (_lightSources == null) {
                    _lightSources = new List<PLightSource>();
                }
                return _lightSources; 
            }
            set { _lightSources = value; }
        }

        private List<PPolyLine> _polyLines = new List<PPolyLine>();
        [ProtoMember(23, Name = @"polyLines", DataFormat = DataFormat.Default)]
        public List<PPolyLine> polyLines {
            get { 
                if (_polyLines == null) {
                    _polyLines = new List<PPolyLine>();
                }
                return _polyLines; 
            }
            set { _polyLines = value; }
        }

        private List<PDimensionLine> _dimensionLines = new List<PDimensionLine>();
        [ProtoMember(24, Name = @"dimensionLines", DataFormat = DataFormat.Default)]
        public List<PDimensionLine> dimensionLines {
            get { 
                if (_dimensionLines == null) {
                    _dimensionLines = new List<PDimensionLine>();
                }
                return _dimensionLines; 
            }
            set { _dimensionLines = value; }
        }

        private List<PNoteObject> _noteObjects = new List<PNoteObject>();
        [ProtoMember(25, Name = @"noteObjects", DataFormat = DataFormat.Default)]
        public List<PNoteObject> noteObjects {
            get { 
                if (_noteObjects == null) {
                    _noteObjects = new List<PNoteObject>();
                }
                return _noteObjects; 
            }
            set { _noteObjects = value; }
        }

        private List<PFigure2D> _figures = new List<PFigure2D>();
        [ProtoMember(26, Name = @"figures", DataFormat = DataFormat.Default)]
        public List<PFigure2D> figures {
            get { 
                if (_figures == null) {
                    _figures = new List<PFigure2D>();
                }
                return _figures; 
            }
            set { _figures = value; }
        }

        private List<PPolygonalChain> _polygonalChains = new List<PPolygonalChain>();
        [ProtoMember(27, Name = @"polygonalChains", DataFormat = DataFormat.Default)]
        public List<PPolygonalChain> polygonalChains {
            get { 
                if (_polygonalChains == null) {
                    _polygonalChains = new List<PPolygonalChain>();
                }
                return _polygonalChains; 
            }
            set { _polygonalChains = value; }
        }

        private List<PDrawedTable> _tables = new List<PDrawedTable>();
        [ProtoMember(28, Name = @"tables", DataFormat = DataFormat.Default)]
        public List<PDrawedTable> tables {
            get { 
                if (_tables == null) {
                    _tables = new List<PDrawedTable>();
                }
                return _tables; 
            }
            set { _tables = value; }
        }

        /// <summary>
        /// Highest tag in use is 29 here, so any member added to this message has to take tag 30 or
        /// above to keep existing data readable.
        /// </summary>
        private List<PWallsPlans> _wallsPlans = new List<PWallsPlans>();
        [ProtoMember(29, Name = @"wallsPlans", DataFormat = DataFormat.Default)]
        public List<PWallsPlans> wallsPlans {
            get { 
                if (_wallsPlans == null) {
                    _wallsPlans = new List<PWallsPlans>();
                }
                return _wallsPlans; 
            }
            set { _wallsPlans = value; }
        }

        /// <summary>
        /// Holds fields with tags this class does not declare, for example a tag 30 written by a
        /// newer schema, so they are written back out on the next serialize.
        /// </summary>
        private IExtension extensionObject;
        /// <summary>
        /// Extensible.GetExtensionObject creates the store on the first call with createIfMissing
        /// true; with false it only returns what already exists.
        /// </summary>
        IExtension IExtensible.GetExtensionObject(bool createIfMissing) {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }

        public void ComparePoints(List<PPoint> _p) {
        }

        public void CompareFurns(List<PFurniture> _furns) {
        }
    }
}
