/*
 * Protobuf-net message pairing a name with a file string, stored as entries of
 * PBaseData.presetList in the order they were added or read.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace ProtoBaseData
{
    [Serializable, ProtoContract(Name = @"PPresetItem")]
    public class PPresetItem : IExtensible
    {
        private string _name = "";

        [ProtoMember(1, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"name"),
         DefaultValue("")]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        private string _file = "";

        /// <summary>
        /// Field 2; as with name, an empty value is not written and reads back as "", so a preset
        /// with an empty file cannot be told apart from one whose file was never set.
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
