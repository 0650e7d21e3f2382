/*
 * Protobuf-net message holding six optional strings named right, left, top, bottom, front and
 * back, each under its own field number from 1 to 6. The class only stores the text and does not
 * check or interpret it. It is reached through PBaseData.env, which stays null when no environment
 * was serialized.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace ProtoBaseData
{
    [Serializable, ProtoContract(Name = @"PEnvironment")]
    public class PEnvironment : IExtensible
    {
        /// <summary>
        /// Because of DefaultValue(""), an empty value is left out of the output and reads back as
        /// "", so it looks the same as a side that was never set.
        /// </summary>
        private string _right = "";

        [ProtoMember(1, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"right"),
         DefaultValue("")]
        public string right
        {
            get { return _right; }
            set { _right = value; }
        }

        private string _left = "";

        [ProtoMember(2, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"left"),
         DefaultValue("")]
        public string left
        {
            get { return _left; }
            set { _left = value; }
        }

        private string _top = "";

        [ProtoMember(3, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"top"),
         DefaultValue("")]
        public string top
        {
            get { return _top; }
            set { _top = value; }
        }

        private string _bottom = "";

        [ProtoMember(4, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"bottom"),
         DefaultValue("")]
        public string bottom
        {
            get { return _bottom; }
            set { _bottom = value; }
        }

        private string _front = "";

        [ProtoMember(5, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"front"),
         DefaultValue("")]
        public string front
        {
            get { return _front; }
            set { _front = value; }
        }

        private string _back = "";

        [ProtoMember(6, IsRequired = false, DataFormat = global::ProtoBuf.DataFormat.Default, Name = @"back"),
         DefaultValue("")]
        public string back
        {
            get { return _back; }
            set { _back = value; }
        }

        private IExtension extensionObject;

        /// <summary>
        /// Fields with numbers this class does not declare are kept in extensionObject while
        /// reading, so a round trip through this class does not lose them.
        /// </summary>
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }
}
