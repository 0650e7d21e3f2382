/*
 * Holds one label as a protobuf-net message with fourteen optional fields, tags 1 to 14, each kept
 * in a private field behind a plain property. Values equal to their DefaultValue are left out on
 * write. A missing field comes back as its initializer, which for the string, int and bool members
 * matches the DefaultValue, so those values survive a round trip. Fields with undeclared tags are
 * kept in the extension object.
 */
using System;
using ProtoBuf;
using System.ComponentModel;

namespace MainScene {
    [Serializable, ProtoContract(Name = @"PLabel")]
    public class PLabel : IExtensible {
        /// <summary>
        /// The three id fields are strings, not ints, so each is written length-prefixed; an empty
        /// id is skipped on write and reads back as empty.
        /// </summary>
        private string _lotid = @"";
        [ProtoMember(1, IsRequired = false, Name = @"lotid", DataFormat = DataFormat.Default), DefaultValue(@"")]
        public string lotid {
            get { return _lotid; }
            set { _lotid = value; }
        }

        private string _categid = @"";
        [ProtoMember(2, IsRequired = false, Name = @"categid", DataFormat = DataFormat.Default), DefaultValue(@"")]
        public string categid {
            get { return _categid; }
            set { _categid = value; }
        }

        private string _catalgid = @"";
        [ProtoMember(3, IsRequired = false, Name = @"catalgid", DataFormat = DataFormat.Default), DefaultValue(@"")]
        public string catalgid {
            get { return _catalgid; }
            set { _catalgid = value; }
        }

        private string _caption = @"";
        [ProtoMember(4, IsRequired = false, Name = @"caption", DataFormat = DataFormat.Default), DefaultValue(@"")]
        public string caption {
            get { return _caption; }
            set { _caption = value; }
        }

        /// <summary>
        /// Optional nested message; it stays unset when tag 5 is missing, so consumers must check
        /// it before use.
        /// </summary>
        private PVector3 _pos = default(PVector3);
        [ProtoMember(5, IsRequired = false, Name = @"pos", DataFormat = DataFormat.Default), DefaultValue(null)]
        public PVector3 pos {
            get { return _pos; }
            set { _pos = value; }
        }

        private int _size;
        [ProtoMember(6, IsRequired = false, Name = @"size", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
        public int size {
            get { return _size; }
            set { _size = value; }
        }

        private int _align;
        [ProtoMember(7, IsRequired = false, Name = @"align", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
        public int align {
            get { return _align; }
            set { _align = value; }
        }

        private int _angle;
        [ProtoMember(8, IsRequired = false, Name = @"angle", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
        public int angle {
            get { return _angle; }
            set { _angle = value; }
        }

        /// <summary>
        /// Like pos, color stays at its default when the input has no tag 9.
        /// </summary>
        private PColor _color = default(PColor);
        [ProtoMember(9, IsRequired = false, Name = @"color", DataFormat = DataFormat.Default), DefaultValue(null)]
        public PColor color {
            get { return _color; }
            set { _color = value; }
        }

        private int _id = default(int);
        [ProtoMember(10, IsRequired = false, Name = @"id", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
        public int id {
            get { return _id; }
            set { _id = value; }
        }

        private int _width;
        [ProtoMember(11, IsRequired = false, Name = @"width", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
        public int width {
            get { return _width; }
            set { _width = value; }
        }

        /// <summary>
        /// Only true is written; false and a missing tag 12 both read back as false.
        /// </summary>
        private bool _calculateAreaAllSections = false;
        [ProtoMember(12, IsRequired = false, Name = @"calculateAreaAllSections", DataFormat = DataFormat.Default), DefaultValue(false)]
        public bool calculateAreaAllSections {
            get { return _calculateAreaAllSections; }
            set { _calculateAreaAllSections = value; }
        }

        private int _sortIndex;
        /// <summary>
        /// Zero is the DefaultValue and is skipped, so a label with index 0 and a label read from
        /// input without tag 13 cannot be told apart.
        /// </summary>
        [ProtoMember(13, IsRequired = false, Name = @"sortIndex", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
        public int sortIndex {
            get { return _sortIndex; }
            set { _sortIndex = value; }
        }

        private string _options = @"";
        [ProtoMember(14, IsRequired = false, Name = @"options", DataFormat = DataFormat.Default), DefaultValue(@"")]
        public string options {
            get { return _options; }
            set { _options = value; }
        }

        /// <summary>
        /// Keeps fields read with tags this class does not declare, so they are written back on the
        /// next serialize.
        /// </summary>
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing) {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }
}
