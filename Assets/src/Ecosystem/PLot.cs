/*
 * Protobuf-net message describing one lot with sixteen optional string fields: a caption, image
 * and model addresses, size, modifier, colour, alpha, property and surface text, a plan type,
 * tags, and the ids of its catalog, its category and itself. Every value, even size or alpha, is
 * held as text, so this class does no parsing or range checks. Lots appear both in PBaseData.lots
 * and inside PCategory.lots; these are separate lists, and the class does not link them.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace ProtoBaseData
{
    [Serializable, ProtoContract(Name = @"PLot")]
    public class PLot : IExtensible
    {
        /// <summary>
        /// Each string starts as "" and, with DefaultValue(""), an empty value is skipped when
        /// writing, which keeps messages small; after reading, an empty field and a missing field
        /// look the same.
        /// </summary>
        private string _caption = "";

        [ProtoMember(1, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"caption"),
         DefaultValue("")]
        public string caption
        {
            get { return _caption; }
            set { _caption = value; }
        }

        private string _prevImgURL = "";

        /// <summary>
        /// The Name values are used only when a schema is generated; the binary layout depends on
        /// the field numbers alone, so renaming a property keeps old data readable, while
        /// renumbering it does not.
        /// </summary>
        [ProtoMember(2, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"prevImgURL"),
         DefaultValue("")]
        public string prevImgURL
        {
            get { return _prevImgURL; }
            set { _prevImgURL = value; }
        }

        private string _planImgUrl = "";

        [ProtoMember(3, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"planImgUrl"),
         DefaultValue("")]
        public string planImgUrl
        {
            get { return _planImgUrl; }
            set { _planImgUrl = value; }
        }

        private string _unity3Durl = "";

        [ProtoMember(4, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"unity3Durl"),
         DefaultValue("")]
        public string unity3Durl
        {
            get { return _unity3Durl; }
            set { _unity3Durl = value; }
        }

        private string _size = "";

        [ProtoMember(5, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"size"),
         DefaultValue("")]
        public string size
        {
            get { return _size; }
            set { _size = value; }
        }

        private string _modifiers = "";

        [ProtoMember(6, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"modifiers"),
         DefaultValue("")]
        public string modifiers
        {
            get { return _modifiers; }
            set { _modifiers = value; }
        }

        private string _modifiers3D = "";

        [ProtoMember(7, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"modifiers3D"),
         DefaultValue("")]
        public string modifiers3D
        {
            get { return _modifiers3D; }
            set { _modifiers3D = value; }
        }

        private string _color = "";

        [ProtoMember(8, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"color"),
         DefaultValue("")]
        public string color
        {
            get { return _color; }
            set { _color = value; }
        }

        private string _alpha = "";

        /// <summary>
        /// alpha is text like every other member, so any numeric meaning is left to the code that
        /// reads it.
        /// </summary>
        [ProtoMember(9, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"alpha"),
         DefaultValue("")]
        public string alpha
        {
            get { return _alpha; }
            set { _alpha = value; }
        }

        private string _props = "";

        [ProtoMember(10, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"props"),
         DefaultValue("")]
        public string props
        {
            get { return _props; }
            set { _props = value; }
        }

        private string _surfaces = "";

        [ProtoMember(11, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"surfaces"),
         DefaultValue("")]
        public string surfaces
        {
            get { return _surfaces; }
            set { _surfaces = value; }
        }

        private string _typeOnPlan = "";

        [ProtoMember(12, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"typeOnPlan"),
         DefaultValue("")]
        public string typeOnPlan
        {
            get { return _typeOnPlan; }
            set { _typeOnPlan = value; }
        }

        private string _tags = "";

        [ProtoMember(13, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"tags"),
         DefaultValue("")]
        public string tags
        {
            get { return _tags; }
            set { _tags = value; }
        }

        private string _catalogId = "";

        /// <summary>
        /// catalogId and categoryId are plain strings and the class holds no reference to a
        /// PCategory, so a lot whose categoryId matches no category still serializes without error.
        /// </summary>
        [ProtoMember(14, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"catalogId"),
         DefaultValue("")]
        public string catalogId
        {
            get { return _catalogId; }
            set { _catalogId = value; }
        }

        private string _categoryId = "";

        [ProtoMember(15, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"categoryId"),
         DefaultValue("")]
        public string categoryId
        {
            get { return _categoryId; }
            set { _categoryId = value; }
        }

        private string _id = "";

        /// <summary>
        /// id uses field 16, the highest number here; protobuf encodes field numbers 1 to 15 with a
        /// one-byte tag and 16 upward with two, so a non-empty id costs one extra byte per lot.
        /// </summary>
        [ProtoMember(16, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"id"),
         DefaultValue("")]
        public string id
        {
            get { return _id; }
            set { _id = value; }
        }

        private IExtension extensionObject;

        /// <summary>
        /// Fields read with numbers this class does not declare are kept in extensionObject and
        /// written back out, so round-tripping a lot does not drop them.
        /// </summary>
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }
}
