/*
 * Holds one environment object's settings as a protobuf-net message: each property wraps a private
 * field and is bound to a fixed wire tag from 1 to 19 by its ProtoMember attribute. On write, a
 * value equal to its DefaultValue is omitted. On read, a field missing from the input keeps its
 * initializer value, so each initializer has to match its DefaultValue or a skipped value comes
 * back changed. Fields with tags this class does not declare are held in the extension object and
 * written out again on the next serialize.
 */
using System;
using ProtoBuf;
using System.ComponentModel;
using System.Collections.Generic;

namespace MainScene {
    /// <summary>
    /// The contract name is the message name protobuf-net uses, for example in a generated schema;
    /// the wire data itself carries only the tag numbers.
    /// </summary>
    [Serializable, ProtoContract(Name = @"PEnvironment")]
    public class PEnvironment : IExtensible {
        private string _url = @"";
        /// <summary>
        /// Tag 1; an empty string equals the DefaultValue and is not written, so an empty url and a
        /// missing one both read back as empty.
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name = @"url", DataFormat = DataFormat.Default), DefaultValue(@"")]
        public string url {
            get { return _url; }
            set { _url = value; }
        }

        private int _angle;
        /// <summary>
        /// TwosComplement stores the int as a plain varint: small non-negative values take one or
        /// two bytes, but any negative angle costs ten bytes on the wire.
        /// </summary>
        [ProtoMember(2, IsRequired = false, Name = @"angle", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
        public int angle {
            get { return _angle; }
            set { _angle = value; }
        }

        private int _rotation;
        [ProtoMember(3, IsRequired = false, Name = @"rotation", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
        public int rotation {
            get { return _rotation; }
            set { _rotation = value; }
        }

        private int _type;
        [ProtoMember(4, IsRequired = false, Name = @"type", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
        public int type {
            get { return _type; }
            set { _type = value; }
        }

        private int _height;
        [ProtoMember(5, IsRequired = false, Name = @"height", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
        public int height {
            get { return _height; }
            set { _height = value; }
        }

        private int _altitude;
        [ProtoMember(6, IsRequired = false, Name = @"altitude", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
        public int altitude {
            get { return _altitude; }
            set { _altitude = value; }
        }

        private int _scale;
        [ProtoMember(7, IsRequired = false, Name = @"scale", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
        public int scale {
            get { return _scale; }
            set { _scale = value; }
        }

        private bool _hidden = false;
        [ProtoMember(8, IsRequired = false, Name = @"hidden", DataFormat = DataFormat.Default), DefaultValue(false)]
        public bool hidden {
            get { return _hidden; }
            set { _hidden = value; }
        }

        /// <summary>
        /// Initializer and DefaultValue both hold 100, so a radius of 100 is never written and
        /// input without tag 9 reads back as 100; if DefaultValue became 50 while the initializer
        /// stayed 100, a radius of 50 would be skipped on write and read back as 100.
        /// </summary>
        private int _radius = 100;
        [ProtoMember(9, IsRequired = false, Name = @"radius", DataFormat = DataFormat.TwosComplement), DefaultValue(100)]
        public int radius {
            get { return _radius; }
            set { _radius = value; }
        }

        private int _h_off;
        [ProtoMember(10, IsRequired = false, Name = @"h_off", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
        public int h_off {
            get { return _h_off; }
            set { _h_off = value; }
        }

        /// <summary>
        /// Pairs the initializer and DefaultValue at 1, as radius does at 100: a value of 1 costs
        /// no bytes, while 0 is written explicitly and reads back as 0.
        /// </summary>
        private int _h_scale = 1;
        [ProtoMember(11, IsRequired = false, Name = @"h_scale", DataFormat = DataFormat.TwosComplement), DefaultValue(1)]
        public int h_scale {
            get { return _h_scale; }
            set { _h_scale = value; }
        }

        private int _v_scale = 1;
        [ProtoMember(12, IsRequired = false, Name = @"v_scale", DataFormat = DataFormat.TwosComplement), DefaultValue(1)]
        public int v_scale {
            get { return _v_scale; }
            set { _v_scale = value; }
        }

        private int _v_off;
        [ProtoMember(13, IsRequired = false, Name = @"v_off", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
        public int v_off {
            get { return _v_off; }
            set { _v_off = value; }
        }

        private string _options = @"";
        [ProtoMember(14, IsRequired = false, Name = @"options", DataFormat = DataFormat.Default), DefaultValue(@"")]
        public string options {
            get { return _options; }
            set { _options = value; }
        }

        /// <summary>
        /// Repeated field with no DefaultValue: an empty list writes nothing, and on reading, the
        /// decoded items are added to the list the getter returns.
        /// </summary>
        private List<PSurface> _colors = new List<PSurface>();
        [ProtoMember(15, Name = @"colors", DataFormat = DataFormat.Default)]
        public List<PSurface> colors {
            // Replaces a null given to the setter with a new empty list, so readers and the
            // deserializer get a list and not null.
            get { 
                if (_colors == null) {
                    _colors = new List<PSurface>();
                }
                return _colors; 
            }
            set { _colors = value; }
        }

        private int _id = default(int);
        [ProtoMember(16, IsRequired = false, Name = @"id", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
        public int id {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Input without tag 17 leaves position at default(PVector3), so code that reads it must
        /// handle the unset case.
        /// </summary>
        private PVector3 _position = default(PVector3);
        [ProtoMember(17, IsRequired = false, Name = @"position", DataFormat = DataFormat.Default), DefaultValue(null)]
        public PVector3 position {
            get { return _position; }
            set { _position = value; }
        }

        private string _caption = @"";
        [ProtoMember(18, IsRequired = false, Name = @"caption", DataFormat = DataFormat.Default), DefaultValue(@"")]
        public string caption {
            get { return _caption; }
            set { _caption = value; }
        }

        private bool _isold = false;
        [ProtoMember(19, IsRequired = false, Name = @"isold", DataFormat = DataFormat.Default), DefaultValue(false)]
        public bool isold {
            get { return _isold; }
            set { _isold = value; }
        }

        /// <summary>
        /// Store for fields read from the wire whose tags are not declared here, so they survive a
        /// read followed by a write.
        /// </summary>
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing) {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }
}
