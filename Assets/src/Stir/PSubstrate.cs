/*
 * Holds a substrate's settings as a protobuf-net message with eight optional tagged fields,
 * omitting values equal to their defaults and keeping undeclared tags in its extension object.
 */
using System;
using ProtoBuf;
using System.ComponentModel;

namespace MainScene {
    [Serializable, ProtoContract(Name = @"PSubstrate")]
    public class PSubstrate : IExtensible {
        private string _url = @"";
        [ProtoMember(1, IsRequired = false, Name = @"url", DataFormat = DataFormat.Default), DefaultValue(@"")]
        public string url {
            get { return _url; }
            set { _url = value; }
        }

        private PVector3 _pos = default(PVector3);
        [ProtoMember(2, IsRequired = false, Name = @"pos", DataFormat = DataFormat.Default), DefaultValue(null)]
        public PVector3 pos {
            get { return _pos; }
            set { _pos = value; }
        }

        private int _scale;
        /// <summary>
        /// Zero is skipped on write, and input without tag 3 gives 0 as well, not 1.
        /// </summary>
        [ProtoMember(3, IsRequired = false, Name = @"scale", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
        public int scale {
            get { return _scale; }
            set { _scale = value; }
        }

        /// <summary>
        /// p1 and p2 are independent optional messages, so either one can be unset when its tag is
        /// missing from the input.
        /// </summary>
        private PVector3 _p1 = default(PVector3);
        [ProtoMember(4, IsRequired = false, Name = @"p1", DataFormat = DataFormat.Default), DefaultValue(null)]
        public PVector3 p1 {
            get { return _p1; }
            set { _p1 = value; }
        }

        private PVector3 _p2 = default(PVector3);
        [ProtoMember(5, IsRequired = false, Name = @"p2", DataFormat = DataFormat.Default), DefaultValue(null)]
        public PVector3 p2 {
            get { return _p2; }
            set { _p2 = value; }
        }

        private int _angle;
        [ProtoMember(6, IsRequired = false, Name = @"angle", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
        public int angle {
            get { return _angle; }
            set { _angle = value; }
        }

        private int _size;
        [ProtoMember(7, IsRequired = false, Name = @"size", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
        public int size {
            get { return _size; }
            set { _size = value; }
        }

        /// <summary>
        /// Defaults to true in both the initializer and DefaultValue: only false is written, and
        /// input without tag 8 reads back as true.
        /// </summary>
        private bool _show = true;
        [ProtoMember(8, IsRequired = false, Name = @"show", DataFormat = DataFormat.Default), DefaultValue(true)]
        public bool show {
            get { return _show; }
            set { _show = value; }
        }

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing) {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }
}
