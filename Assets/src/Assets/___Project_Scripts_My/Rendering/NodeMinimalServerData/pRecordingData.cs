/*
 * protobuf-net data contracts for a recording. A pRecording holds a frame rate, a name and ordered
 * frames. Each pRecordingFrame holds the input events of that frame (pInputInfo) and key/value
 * synced properties (pDictionaryItem wrapping a pFrameProperty). The ProtoMember tag numbers, not
 * declaration order or names, define the wire format, so changing a tag breaks existing data. Each
 * class implements IExtensible so fields unknown to this schema are kept across a read and write.
 */
using System.Collections.Generic;
using ProtoBuf;
using System.ComponentModel;

namespace DravoLix
{
	/// <summary>
	/// Top-level message. Lists are created empty and recreated when set to null, so readers never
	/// see null.
	/// </summary>
	[ProtoContract(Name = @"pRecording")]
	[System.Serializable]
	public class pRecording : global::ProtoBuf.IExtensible
	{
		public pRecording() {}

		private int _frameRate = default(int);
		/// <summary>
		/// TwosComplement writes a negative value as a ten-byte varint. The default 0 is not
		/// written.
		/// </summary>
		[ProtoMember(1, IsRequired = false, Name = @"frameRate", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int frameRate
		{
			get { return _frameRate; }
			set { _frameRate = value; }
		}
		private List<pRecordingFrame> _frames = new List<pRecordingFrame>();
		[ProtoMember(2, Name = @"frames", DataFormat = DataFormat.Default)]
		public List<pRecordingFrame> frames
		{
			get
			{
				// Protects against a null assigned through the setter or during deserialization.
				if (_frames == null)
					_frames = new List<pRecordingFrame>();
				return _frames;
			}
			set { _frames = value; }
		}

		private string _name = "";
		[ProtoMember(3, IsRequired = false, Name = @"name", DataFormat = DataFormat.Default)]
		[DefaultValue("")]
		public string name
		{
			get { return _name; }
			set { _name = value; }
		}

		#region Implementation of IExtensible
		private IExtension extensionObject;

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
		#endregion
	}

	/// <summary>
	/// One frame. The position in pRecording.frames is the only frame index.
	/// </summary>
	[ProtoContract(Name = @"pRecordingFrame")]
	[System.Serializable]
	public class pRecordingFrame : global::ProtoBuf.IExtensible
	{
		public pRecordingFrame() {}

		/// <summary>
		/// Repeated field. The deserializer appends to the existing list instance.
		/// </summary>
		private List<pInputInfo> _inputs = new List<pInputInfo>();
		[ProtoMember(1, Name = @"inputs", DataFormat = DataFormat.Default)]
		public List<pInputInfo> inputs
		{
			get
			{
				if (_inputs == null)
					_inputs = new List<pInputInfo>();
				return _inputs;
			}
			set { _inputs = value; }
		}

		/// <summary>
		/// Key/value pairs kept as a list, because the contract has no map. Duplicate keys are not
		/// prevented.
		/// </summary>
		private List<pDictionaryItem> _syncedProperties = new List<pDictionaryItem>();
		[ProtoMember(2, Name = @"syncedProperties", DataFormat = DataFormat.Default)]
		public List<pDictionaryItem> syncedProperties
		{
			get
			{
				if (_syncedProperties == null)
					_syncedProperties = new List<pDictionaryItem>();
				return _syncedProperties;
			}
			set { _syncedProperties = value; }
		}

		#region Implementation of IExtensible
		private IExtension extensionObject;

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
		#endregion
	}

	/// <summary>
	/// One synced property. value is a nested message and may be null when absent.
	/// </summary>
	[ProtoContract(Name = @"pDictionaryItem")]
	[System.Serializable]
	public class pDictionaryItem : global::ProtoBuf.IExtensible
	{
		public pDictionaryItem() {}

		private string _key = "";
		[ProtoMember(1, IsRequired = false, Name = @"key", DataFormat = DataFormat.Default)]
		[DefaultValue("")]
		public string key
		{
			get { return _key; }
			set { _key = value; }
		}

		/// <summary>
		/// A null value is simply not written.
		/// </summary>
		private pFrameProperty _value = null;
		[ProtoMember(2, IsRequired = false, Name = @"value", DataFormat = DataFormat.Default)]
		[DefaultValue(null)]
		public pFrameProperty value
		{
			get { return _value; }
			set { _value = value; }
		}

		#region Implementation of IExtensible
		private IExtension extensionObject;

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
		#endregion
	}

	/// <summary>
	/// One input event. Which fields are meaningful depends on inputType, whose values are given
	/// meaning elsewhere.
	/// </summary>
	[ProtoContract(Name = @"pInputInfo")]
	[System.Serializable]
	public class pInputInfo : global::ProtoBuf.IExtensible
	{
		public pInputInfo() { }
		private int _inputType = default(int);
		[ProtoMember(1, IsRequired = false, Name = @"inputType", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int inputType
		{
			get { return _inputType; }
			set { _inputType = value; }
		}
		private string _inputName = @"";
		[ProtoMember(2, IsRequired = false, Name = @"inputName", DataFormat = DataFormat.Default)]
		[DefaultValue(@"")]
		public string inputName
		{
			get { return _inputName; }
			set { _inputName = value; }
		}
		private string _keyCode = @"";
		[ProtoMember(3, IsRequired = false, Name = @"keyCode", DataFormat = DataFormat.Default)]
		[DefaultValue(@"")]
		public string keyCode
		{
			get { return _keyCode; }
			set { _keyCode = value; }
		}
		/// <summary>
		/// -1 is the declared default, so -1 is not written, and a missing field comes back as -1
		/// through the initializer.
		/// </summary>
		private int _mouseButtonNum = -1;
		[ProtoMember(4, IsRequired = false, Name = @"mouseButtonNum", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(-1)]
		public int mouseButtonNum
		{
			get { return _mouseButtonNum; }
			set { _mouseButtonNum = value; }
		}
		private bool _buttonState = default(bool);
		[ProtoMember(5, IsRequired = false, Name = @"buttonState", DataFormat = DataFormat.Default)]
		[DefaultValue(default(bool))]
		public bool buttonState
		{
			get { return _buttonState; }
			set { _buttonState = value; }
		}
		private int _mouseButtonID = -1;
		/// <summary>
		/// Tag 7 is declared before tag 6. The order only affects reading the source, not the
		/// encoding.
		/// </summary>
		[ProtoMember(7, IsRequired = false, Name = @"mouseButtonID", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(-1)]
		public int mouseButtonID
		{
			get { return _mouseButtonID; }
			set { _mouseButtonID = value; }
		}
		private string _axisValue = @"";
		/// <summary>
		/// Axis value is carried as a string, not a number.
		/// </summary>
		[ProtoMember(6, IsRequired = false, Name = @"axisValue", DataFormat = DataFormat.Default)]
		[DefaultValue(@"")]
		public string axisValue
		{
			get { return _axisValue; }
			set { _axisValue = value; }
		}

		#region Implementation of IExtensible
		/// <summary>
		/// Holds unknown fields for round-tripping. It is created lazily by
		/// Extensible.GetExtensionObject.
		/// </summary>
		private IExtension extensionObject;

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
		#endregion
	}

	/// <summary>
	/// Name/property string pair. Both default to "", which is not written.
	/// </summary>
	[ProtoContract(Name = @"pFrameProperty")]
	[System.Serializable]
	public class pFrameProperty : global::ProtoBuf.IExtensible
	{
		public pFrameProperty() { }

		private string _name = "";
		[ProtoMember(1, IsRequired = false, Name = @"name", DataFormat = DataFormat.Default)]
		[DefaultValue("")]
		public string name
		{
			get { return _name; }
			set { _name = value; }
		}

		private string _property = "";
		[ProtoMember(2, IsRequired = false, Name = @"property", DataFormat = DataFormat.Default)]
		[DefaultValue("")]
		public string property
		{
			get { return _property; }
			set { _property = value; }
		}

		#region Implementation of IExtensible
		private IExtension extensionObject;

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
		#endregion
	}
}
