/*
 * Protobuf-net message for one node of a category tree: an id, caption, tags, two integer codes
 * and a hidden flag, plus nested lots and child categories of this same type, so a catalog can be
 * any depth. lotIds holds plain string references beside the embedded lots list, and nothing in
 * this class keeps the two in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;

namespace ProtoBaseData
{
    [Serializable, ProtoContract(Name = @"PCategory")]
    public class PCategory : IExtensible
    {
        /// <summary>
        /// Repeated field 1; on reading, entries are appended to whatever the list already holds,
        /// so merging into a populated instance adds ids rather than replacing them.
        /// </summary>
        private List<string> _lotIds = new List<string>();

        [ProtoMember(1, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"lotIds")]
        public List<string> lotIds
        {
            get { return _lotIds ?? (_lotIds = new List<string>()); }
            set { _lotIds = value; }
        }

        /// <summary>
        /// Strings start as "" and, with DefaultValue(""), an empty value is not written, so an
        /// empty id and an absent id read back the same.
        /// </summary>
        private string _id = "";

        [ProtoMember(2, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"id"),
         DefaultValue("")]
        public string id
        {
            get { return _id; }
            set { _id = value; }
        }

        private string _caption = "";

        [ProtoMember(3, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"caption"),
         DefaultValue("")]
        public string caption
        {
            get { return _caption; }
            set { _caption = value; }
        }

        private string _tags = "";

        [ProtoMember(4, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"tags"),
         DefaultValue("")]
        public string tags
        {
            get { return _tags; }
            set { _tags = value; }
        }

        private int _type = default(int);

        /// <summary>
        /// TwosComplement writes a plain varint: small non-negative codes such as 3 take one byte,
        /// but a negative value such as -1 takes ten.
        /// </summary>
        [ProtoMember(5, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.TwosComplement, Name = @"type"),
         DefaultValue(default(int))]
        public int type
        {
            get { return _type; }
            set { _type = value; }
        }

        private int _subType = default(int);

        [ProtoMember(6, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.TwosComplement, Name = @"subType"),
         DefaultValue(default(int))]
        public int subType
        {
            get { return _subType; }
            set { _subType = value; }
        }

        private bool _hidden = default(bool);

        /// <summary>
        /// With DefaultValue(false), a false flag is left out of the output, and a missing field
        /// reads back as false.
        /// </summary>
        [ProtoMember(7, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"hidden"),
         DefaultValue(default(bool))]
        public bool hidden
        {
            get { return _hidden; }
            set { _hidden = value; }
        }

        private List<PLot> _lots = new List<PLot>();

        [ProtoMember(8, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"lots")]
        public List<PLot> lots
        {
            get { return _lots ?? (_lots = new List<PLot>()); }
            set { _lots = value; }
        }

        private List<PCategory> _categories = new List<PCategory>();

        /// <summary>
        /// Each child is itself a PCategory, so writing a category writes its whole subtree nested
        /// inside field 9, and reading rebuilds it the same way.
        /// </summary>
        [ProtoMember(9, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"categories")]
        public List<PCategory> categories
        {
            get { return _categories ?? (_categories = new List<PCategory>()); }
            set { _categories = value; }
        }

        private IExtension extensionObject;

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }
}
