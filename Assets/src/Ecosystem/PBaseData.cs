/*
 * Root protobuf-net message that bundles a category tree, a flat list of lots, language, property
 * and preset entries, and one optional environment, all serialized and read back as one unit. Each
 * list property creates its list on demand, so readers can add to it without a null check, while
 * env alone may stay null. Unknown fields met while reading are kept in the extension object and
 * written out again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;

namespace ProtoBaseData
{
    [Serializable, ProtoContract(Name = @"PBaseData")]
    public class PBaseData : IExtensible
    {
        private List<PCategory> _catalog = new List<PCategory>();

        /// <summary>
        /// Field numbers 1 to 6 fix the wire layout; renumbering a member makes existing data read
        /// into the wrong property or get dropped.
        /// </summary>
        [ProtoMember(1, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"catalog")]
        public List<PCategory> catalog
        {
            // A null passed to the setter is replaced by a fresh empty list on the next get, so
            // callers never receive null here.
            get { return _catalog ?? (_catalog = new List<PCategory>()); }
            set { _catalog = value; }
        }

        private List<PLot> _lots = new List<PLot>();

        [ProtoMember(2, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"lots")]
        public List<PLot> lots
        {
            get { return _lots ?? (_lots = new List<PLot>()); }
            set { _lots = value; }
        }

        private List<PLangItem> _langList = new List<PLangItem>();

        [ProtoMember(3, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"langList")]
        public List<PLangItem> langList
        {
            get { return _langList ?? (_langList = new List<PLangItem>()); }
            set { _langList = value; }
        }

        private List<PPropItem> _propList = new List<PPropItem>();

        [ProtoMember(4, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"propList")]
        public List<PPropItem> propList
        {
            get { return _propList ?? (_propList = new List<PPropItem>()); }
            set { _propList = value; }
        }

        private PEnvironment _env = null;

        /// <summary>
        /// No instance is created up front, so data without field 5 leaves env null and every
        /// caller must check it before use.
        /// </summary>
        [ProtoMember(5, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"env"),
         DefaultValue(null)]
        public PEnvironment env
        {
            get { return _env; }
            set { _env = value; }
        }

        private List<PPresetItem> _presetList = new List<PPresetItem>();

        [ProtoMember(6, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"presetList")]
        public List<PPresetItem> presetList
        {
            get { return _presetList ?? (_presetList = new List<PPresetItem>()); }
            set { _presetList = value; }
        }

        private IExtension extensionObject;

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }
}
