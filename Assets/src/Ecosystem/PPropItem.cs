/*
 * Protobuf-net message pairing a name with a function string, held as entries of
 * PBaseData.propList; this class stores the function text as is and neither runs nor checks it.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace ProtoBaseData
{
    [Serializable, ProtoContract(Name = @"PPropItem")]
    public class PPropItem : IExtensible
    {
        private string _name = "";

        [ProtoMember(1, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"name"),
         DefaultValue("")]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        private string _function = "";

        [ProtoMember(2, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"function"),
         DefaultValue("")]
        public string function
        {
            get { return _function; }
            set { _function = value; }
        }

        private IExtension extensionObject;

        /// <summary>
        /// Undeclared fields read into a PPropItem are kept in extensionObject and written back
        /// out, so they survive a read followed by a write.
        /// </summary>
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }
}
