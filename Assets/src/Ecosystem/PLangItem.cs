/*
 * Protobuf-net message pairing a lang string with a file string; PBaseData.langList holds any
 * number of these, and nothing here stops a lang value from appearing twice.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace ProtoBaseData
{
    [Serializable, ProtoContract(Name = @"PLangItem")]
    public class PLangItem : IExtensible
    {
        private string _lang = "";

        [ProtoMember(1, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"lang"),
         DefaultValue("")]
        public string lang
        {
            get { return _lang; }
            set { _lang = value; }
        }

        private string _file = "";

        /// <summary>
        /// Field 2; an empty file is not written and reads back as "", the same as one never set.
        /// </summary>
        [ProtoMember(2, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"file"),
         DefaultValue("")]
        public string file
        {
            get { return _file; }
            set { _file = value; }
        }

        private IExtension extensionObject;

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }
}
