/*
 * Declares the protobuf-net message contracts for drawing and scene data: table cells, polylines,
 * contours with curved nodes, roofs, saved favourite elements and furniture sets, integer vectors
 * and size markers. Each class is a plain property bag whose ProtoMember tags fix its wire layout.
 * Nested messages are stored by reference, with PVector3 reused for positions, rotations, sizes
 * and normals. Each class keeps an extension object so that fields with tags it does not declare
 * are carried through a read and a write. Only PVector3 and PVector2 add behaviour, overriding
 * Equals to compare by value.
 */
using System.Collections.Generic;
using System;
using System.ComponentModel;
using UnityEngine;
using ProtoBuf;

namespace MainScene
{
	/// <summary>
	/// One cell of a drawn table, addressed by row and column, with its own background, font,
	/// alignment, margin and content settings. Its content is either text or a lot id, and the lot
	/// can be flagged for a 3D view.
	/// </summary>
	[Serializable, ProtoContract(Name = @"PDrawedTableCell")]
  	public class PDrawedTableCell : IExtensible
  	{
      /// <summary>
      /// Every field initializer here equals the DefaultValue on its property. protobuf-net omits a
      /// member equal to its DefaultValue when writing, and an omitted member keeps its initializer
      /// when reading, so a mismatch between the two would change values on a round trip.
      /// </summary>
      int _row = 0;
      int _column = 0;
      PColor _bgColor = null;
      int _fontSize = 0;
      PColor _fontColor = null;
      int _contentAlign = 0;
      int _contentType = 0;
      int _margin = 0;
      bool _contentLot3dView = false;
      /// <summary>
      /// This is the only member of the cell that starts as true. A hidden cell writes visible =
      /// false, and a visible cell writes nothing, then reads back as true from this initializer.
      /// </summary>
      bool _visible = true;
      string _contentLotId = "";
      string _contentText = "";
  		/// <summary>
  		/// ZigZag maps signed ints to unsigned before varint encoding, so small negatives stay
  		/// short: -1 becomes 1 and 1 becomes 2, one byte each. Plain varint would spend ten bytes
  		/// on -1.
  		/// </summary>
  		[ProtoMember(1, IsRequired = false, Name = @"row", DataFormat = DataFormat.ZigZag), DefaultValue(0)]
  		public int row
  		{
  			get { return _row; }
  			set {_row = value;}
  		}

  		[ProtoMember(2, IsRequired = false, Name = @"column", DataFormat = DataFormat.ZigZag), DefaultValue(0)]
  		public int column
  		{
  			get { return _column; }
  			set {_column = value;}
  		}

  		[ProtoMember(3, IsRequired = false, Name = @"bgColor", DataFormat = DataFormat.Default), DefaultValue(null)]
  		public PColor bgColor
  		{
  			get { return _bgColor; }
  			set {_bgColor = value;}
  		}
  		/// <summary>
  		/// Tags are the wire identity and do not follow declaration order: visible uses tag 4
  		/// although it is declared after bgColor. Renumbering any tag changes how stored data is
  		/// read.
  		/// </summary>
  		[ProtoMember(4, IsRequired = false, Name = @"visible", DataFormat = DataFormat.Default), DefaultValue(true)]
  		public bool visible
  		{
  			get { return _visible; }
  			set {_visible = value;}
  		}

  		[ProtoMember(5, IsRequired = false, Name = @"fontSize", DataFormat = DataFormat.ZigZag), DefaultValue(0)]
  		public int fontSize
  		{
  			get { return _fontSize; }
  			set {_fontSize = value;}
  		}

  		[ProtoMember(6, IsRequired = false, Name = @"fontColor", DataFormat = DataFormat.Default), DefaultValue(null)]
  		public PColor fontColor
  		{
  			get { return _fontColor; }
  			set {_fontColor = value;}
  		}
  		[ProtoMember(7, IsRequired = false, Name = @"contentAlign", DataFormat = DataFormat.ZigZag), DefaultValue(0)]
  		public int contentAlign
  		{
  			get { return _contentAlign; }
  			set {_contentAlign = value;}
  		}
  		[ProtoMember(8, IsRequired = false, Name = @"contentType", DataFormat = DataFormat.ZigZag), DefaultValue(0)]
  		public int contentType
  		{
  			get { return _contentType; }
  			set {_contentType = value;}
  		}
  		[ProtoMember(9, IsRequired = false, Name = @"margin", DataFormat = DataFormat.ZigZag), DefaultValue(0)]
  		public int margin
  		{
  			get { return _margin; }
  			set {_margin = value;}
  		}

  		[ProtoMember(10, IsRequired = false, Name = @"contentLotId", DataFormat = DataFormat.Default), DefaultValue("")]
  		public string contentLotId
  		{
  			get { return _contentLotId; }
  			set {_contentLotId = value;}
  		}
  		[ProtoMember(11, IsRequired = false, Name = @"contentText", DataFormat = DataFormat.Default), DefaultValue("")]
  		public string contentText
  		{
  			get { return _contentText; }
  			set {_contentText = value;}
  		}
  		/// <summary>
  		/// Tag 12 is the highest in this class. A new member needs a tag not used above, or older
  		/// data would be read into the wrong property.
  		/// </summary>
  		[ProtoMember(12, IsRequired = false, Name = @"contentLot3dView", DataFormat = DataFormat.Default)]
		[DefaultValue(false)]
		public bool contentLot3dView
		{
			get { return _contentLot3dView; }
			set {_contentLot3dView = value;}
		}
  		/// <summary>
  		/// Holds the fields read from the stream whose tags this class does not declare, so they
  		/// can be written back unchanged. It stays null until the extension is asked for with
  		/// createIfMissing set.
  		/// </summary>
  		IExtension extensionObject;
  		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
  		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  	}

	/// <summary>
	/// A line made of ordered points with an integer id, an options string, an include-in-plan flag
	/// and a 2D flag. Both flags default to true.
	/// </summary>
	[Serializable, ProtoContract(Name = @"PPolyLine")]
  	public class PPolyLine : IExtensible
  	{
      int _id = 0;
	  	/// <summary>
	  	/// Starts empty, so a new polyline serializes no points at all, because an empty repeated
	  	/// field writes nothing.
	  	/// </summary>
	  	private List<PPolyLinePoint> _points = new List<PPolyLinePoint>();
  		private string _options = "";
  		private bool _includeToPlan = true;
  		private bool _is2D = true;
		[ProtoMember(1, IsRequired = false, Name = @"id", DataFormat = DataFormat.ZigZag), DefaultValue(0)]
		public int id
		{
			get { return _id; }
			set {_id = value;}
		}

		  /// <summary>
		  /// A repeated member has no DefaultValue and no IsRequired. When reading, each point in
		  /// the stream is added to the list the getter returns.
		  /// </summary>
		  [ProtoMember(2, Name = @"points", DataFormat = DataFormat.Default)]
		public List<PPolyLinePoint> points
		{
			get
			{
			  // The setter accepts null, so the getter replaces a null list with a new empty one.
			  // Callers and the serializer therefore always get a list to add to.
			  if(_points == null)
			  {
				  _points = new List<PPolyLinePoint>();
			  }
			  return _points;
			}
			set { _points = value; }
		}

  		[ProtoMember(3, IsRequired = false, Name = @"options", DataFormat = DataFormat.Default), DefaultValue("")]
  		public string options
  		{
  			get { return _options; }
  			set {_options = value;}
  		}
		  /// <summary>
		  /// Defaults to true, so only an excluded polyline writes this flag. A missing value reads
		  /// back as included.
		  /// </summary>
		  [ProtoMember(4, IsRequired = false, Name = @"includeToPlan", DataFormat = DataFormat.Default)]
		[DefaultValue(true)]
		public bool includeToPlan
		{
			get { return _includeToPlan; }
			set {_includeToPlan = value;}
		}

		[ProtoMember(5, IsRequired = false, Name = @"is2D", DataFormat = DataFormat.Default)]
		[DefaultValue(true)]
		public bool is2D
		{
		  get { return _is2D; }
		  set {_is2D = value;}
		}

  		IExtension extensionObject;
  		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
  		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  	}

  	/// <summary>
  	/// One polyline vertex. It holds a position, a local position and a normal, each null until
  	/// set. A null message member is simply not written.
  	/// </summary>
  	[Serializable, ProtoContract(Name = @"PPolyLinePoint")]
  	public class PPolyLinePoint : IExtensible
  	{
  		PVector3 _pos = null;
  		PVector3 _localPos = null;
  		PVector3 _normal = null;
  	    /// <summary>
  	    /// -1 is the unlinked value. It matches the DefaultValue, so unlinked points write nothing
  	    /// for this member, and ZigZag keeps any written -1 at one byte.
  	    /// </summary>
  	    int _linkedObjectId = -1;
  		[ProtoMember(1, IsRequired = false, Name = @"pos", DataFormat = DataFormat.Default), DefaultValue(null)]
  		public PVector3 pos
  		{
  			get { return _pos; }
  			set {_pos = value;}
  		}
  		[ProtoMember(2, IsRequired = false, Name = @"localPos", DataFormat = DataFormat.Default), DefaultValue(null)]
  		public PVector3 localPos
  		{
  			get { return _localPos; }
  			set {_localPos = value;}
  		}
  		[ProtoMember(3, IsRequired = false, Name = @"normal", DataFormat = DataFormat.Default), DefaultValue(null)]
  		public PVector3 normal
  		{
  			get { return _normal; }
  			set {_normal = value;}
  		}
		[ProtoMember(4, IsRequired = false, Name = @"linkedObjectId", DataFormat = DataFormat.ZigZag), DefaultValue(-1)]
		public int linkedObjectId
		{
			get { return _linkedObjectId; }
			set {_linkedObjectId = value;}
		}

  		IExtension extensionObject;
  		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
  		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  	}

	/// <summary>
	/// A contour placed at pos with rotation rot and extruded by an integer height. It holds its
	/// outline points, per-surface colours and PAdvNode entries that can mark curves. It also has
	/// draw, options, plan and id settings, and is tied to a lot id.
	/// </summary>
	[Serializable, ProtoContract(Name = @"PAdvancedContour")]
  	public class PAdvancedContour : IExtensible
  	{
      string _lotid = "";
      int _height = 0;
	    PVector3 _pos = null;
	    PVector3 _rot = null;
	    /// <summary>
	    /// All three lists start empty and are recreated by their getters if set to null, so code
	    /// that adds to colors, points or nodes never needs a null check.
	    /// </summary>
	    System.Collections.Generic.List<PSurface> _colors = new System.Collections.Generic.List<PSurface>();
		System.Collections.Generic.List<PVector3> _points = new System.Collections.Generic.List<PVector3>();
		System.Collections.Generic.List<PAdvNode> _nodes = new System.Collections.Generic.List<PAdvNode>();
		bool _alwaysDraw = false;
		string _options = "";
		bool _includeToPlan = true;
		int _id = 0;
		[ProtoMember(1, IsRequired = false, Name = @"lotid", DataFormat = DataFormat.Default), DefaultValue("")]
		public string lotid
		{
			get { return _lotid; }
			set {_lotid = value;}
		}
		[ProtoMember(2, IsRequired = false, Name = @"height", DataFormat = DataFormat.ZigZag), DefaultValue(0)]
		public int height
		{
			get { return _height; }
			set {_height = value;}
		}
		/// <summary>
		/// Tags go 1, 2, then 4 through 12 in this class. A new member must not reuse one of these
		/// numbers.
		/// </summary>
		[ProtoMember(4, IsRequired = false, Name = @"pos", DataFormat = DataFormat.Default), DefaultValue(null)]
		public PVector3 pos
		{
			get { return _pos; }
			set {_pos = value;}
		}
		[ProtoMember(5, IsRequired = false, Name = @"rot", DataFormat = DataFormat.Default), DefaultValue(null)]
		public PVector3 rot
		{
			get { return _rot; }
			set {_rot = value;}
		}
		/// <summary>
		/// The surfaces are kept in list order, and that order is preserved on the wire. Code that
		/// matches colours to faces by index depends on it.
		/// </summary>
		[ProtoMember(6, Name = @"colors", DataFormat = DataFormat.Default)]
		public List<PSurface> colors
		{
			get
			{
			  if(_colors == null)
			  {
				  _colors = new List<PSurface>();
			  }
			    return _colors;
			}
			set { _colors = value; }
		}

		[ProtoMember(7, Name = @"points", DataFormat = DataFormat.Default)]
		public List<PVector3> points
		{
			get
			{
			  if(_points == null)
			  {
				  _points = new List<PVector3>();
			  }
			    return _points;
			}
			set { _points = value; }
		}

		[ProtoMember(8, Name = @"nodes", DataFormat = DataFormat.Default)]
		public List<PAdvNode> nodes
		{
			get
			{
			  if(_nodes == null)
			  {
				  _nodes = new List<PAdvNode>();
			  }
			    return _nodes;
			}
			set { _nodes = value; }
		}

		/// <summary>
		/// Defaults to false, so only contours marked to always draw write this member.
		/// </summary>
		[ProtoMember(9, IsRequired = false, Name = @"alwaysDraw", DataFormat = DataFormat.Default)]
		[DefaultValue(false)]
		public bool alwaysDraw
		{
			get { return _alwaysDraw; }
			set {_alwaysDraw = value;}
		}

		[ProtoMember(10, IsRequired = false, Name = @"options", DataFormat = DataFormat.Default), DefaultValue("")]
		public string options
		{
			get { return _options; }
			set {_options = value;}
		}
		[ProtoMember(11, IsRequired = false, Name = @"includeToPlan", DataFormat = DataFormat.Default)]
		[DefaultValue(true)]
		public bool includeToPlan
		{
			get { return _includeToPlan; }
			set {_includeToPlan = value;}
		}
		/// <summary>
		/// id takes tag 12 even though it is declared last. It defaults to 0, so a zero id is not
		/// written and reads back as 0.
		/// </summary>
		[ProtoMember(12, IsRequired = false, Name = @"id", DataFormat = DataFormat.ZigZag), DefaultValue(0)]
		public int id
		{
			get { return _id; }
			set {_id = value;}
		}
		IExtension extensionObject;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
		}
  	}

  	/// <summary>
  	/// A contour node with a curved flag, an optional curve point, and two ints ps and pe written
  	/// with ZigZag encoding. All four members default to false, null or 0.
  	/// </summary>
  	[Serializable, ProtoContract(Name = @"PAdvNode")]
  	public class PAdvNode : IExtensible
  	{
  		bool _curved = false;
  		PVector3 _curvedPoint = null;
  		int _ps = 0;
  		int _pe = 0;

  		[ProtoMember(1, IsRequired = false, Name = @"curved", DataFormat = DataFormat.Default), DefaultValue(false)]
  		public bool curved
  		{
  			get { return _curved; }
  			set {_curved = value;}
  		}
  		/// <summary>
  		/// Stays null when the node is not curved. Because a null message is omitted, straight
  		/// nodes write only the members that differ from their defaults.
  		/// </summary>
  		[ProtoMember(2, IsRequired = false, Name = @"curvedPoint", DataFormat = DataFormat.Default), DefaultValue(null)]
  		public PVector3 curvedPoint
  		{
  			get { return _curvedPoint; }
  			set {_curvedPoint = value;}
  		}

		[ProtoMember(3, IsRequired = false, Name = @"ps", DataFormat = DataFormat.ZigZag), DefaultValue(0)]
		public int ps
		{
      	get { return _ps; }
      	set {_ps = value;}
    	}
		[ProtoMember(4, IsRequired = false, Name = @"pe", DataFormat = DataFormat.ZigZag), DefaultValue(0)]
		public int pe
    	{
      	get { return _pe; }
      	set {_pe = value;}
    	}

  		IExtension extensionObject;
  		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
  		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  	}


	/// <summary>
	/// A roof tied to a lot id, with options, position, rotation, per-surface colours and an
	/// integer type. It also has three flags: alwaysDraw, isBlocked and fixTiltAngle.
	/// </summary>
	[Serializable, ProtoContract(Name = @"PRoof")]
  	public class PRoof : IExtensible
  	{
      string _lotid = "";
      string _options = "";
	    PVector3 _pos = null;
	    PVector3 _rot = null;
	    System.Collections.Generic.List<PSurface> _colors = new System.Collections.Generic.List<PSurface>();
      int _type = 0;
      bool _alwaysDraw = false;
      bool _isBlocked = false;
      /// <summary>
      /// fixTiltAngle starts true, unlike the other two flags. It is written only when set to
      /// false, and a missing value reads back as true.
      /// </summary>
      bool _fixTiltAngle = true;
  		[ProtoMember(1, IsRequired = false, Name = @"lotid", DataFormat = DataFormat.Default), DefaultValue("")]
  		public string lotid
  		{
  			get { return _lotid; }
  			set {_lotid = value;}
  		}
  		[ProtoMember(2, IsRequired = false, Name = @"options", DataFormat = DataFormat.Default), DefaultValue("")]
  		public string options
  		{
  			get { return _options; }
  			set {_options = value;}
  		}
  		[ProtoMember(3, IsRequired = false, Name = @"pos", DataFormat = DataFormat.Default), DefaultValue(null)]
  		public PVector3 pos
  		{
  			get { return _pos; }
  			set {_pos = value;}
  		}
  		[ProtoMember(4, IsRequired = false, Name = @"rot", DataFormat = DataFormat.Default), DefaultValue(null)]
  		public PVector3 rot
  		{
  			get { return _rot; }
  			set {_rot = value;}
  		}
  		/// <summary>
  		/// Uses the same null-to-empty getter as the other lists, so colors is never null when
  		/// read.
  		/// </summary>
  		[ProtoMember(5, Name = @"colors", DataFormat = DataFormat.Default)]
  		public List<PSurface> colors
  		{
  			get
  			{
  			  if(_colors == null)
  			  {
  				  _colors = new List<PSurface>();
  			  }
  			    return _colors;
  			}
  			set { _colors = value; }
  		}
  		[ProtoMember(6, IsRequired = false, Name = @"type", DataFormat = DataFormat.ZigZag), DefaultValue(0)]
  		public int type
  		{
  			get { return _type; }
  			set { _type = value;}
  		}
  		[ProtoMember(7, IsRequired = false, Name = @"alwaysDraw", DataFormat = DataFormat.Default)]
		[DefaultValue(false)]
  		public bool alwaysDraw
  		{
			get { return _alwaysDraw; }
			set {_alwaysDraw = value;}
  		}
  		[ProtoMember(8, IsRequired = false, Name = @"isBlocked", DataFormat = DataFormat.Default)]
  		[DefaultValue(false)]
        public bool isBlocked
  		{
  			get { return _isBlocked; }
  			set {_isBlocked = value;}
  		}
  		[ProtoMember(9, IsRequired = false, Name = @"fixTiltAngle", DataFormat = DataFormat.Default)]
  		[DefaultValue(true)]
  		public bool fixTiltAngle
  		{
  			get { return _fixTiltAngle; }
  			set {_fixTiltAngle = value;}
  		}
  		IExtension extensionObject;
  		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
  		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  	}

	/// <summary>
	/// Root message for the saved favourite elements. It is a single repeated list, in the order
	/// the elements were added.
	/// </summary>
	[Serializable, ProtoContract(Name = @"PCustomFavs")]
  	public class PCustomFavs : IExtensible
  	{
	  	private List<PCustomFavElement> _favs = new List<PCustomFavElement>();
		  [ProtoMember(1, Name = @"favs", DataFormat = DataFormat.Default)]
		public List<PCustomFavElement> favs
		{
			get
			{
			  if(_favs == null)
			  {
				  _favs = new List<PCustomFavElement>();
			  }
			  return _favs;
			}
			set { _favs = value; }
		}
  		IExtension extensionObject;
  		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
  		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  	}

  	/// <summary>
  	/// Wraps one PFurniture with a shift vector. Both start null and are omitted from the stream
  	/// until set.
  	/// </summary>
  	[Serializable, ProtoContract(Name = @"PCustomFurniture")]
  	public class PCustomFurniture : IExtensible
  	{
  	  PFurniture _furn = null;
  	      PVector3 _shift = null;
  		[ProtoMember(1, IsRequired = false, Name = @"furn", DataFormat = DataFormat.Default), DefaultValue(null)]
  		public PFurniture furn
  		{
  			get { return _furn; }
  			set {_furn = value;}
  		}
  		[ProtoMember(2, IsRequired = false, Name = @"shift", DataFormat = DataFormat.Default), DefaultValue(null)]
  		public PVector3 shift
  		{
  			get { return _shift; }
  			set {_shift = value;}
  		}
  		IExtension extensionObject;
  		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
  		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  	}

  	/// <summary>
  	/// A named favourite set made of furniture entries and labels. Both lists use lazily recreated
  	/// empty lists.
  	/// </summary>
  	[Serializable, ProtoContract(Name = @"PCustomSet")]
  	public class PCustomSet : IExtensible
  	{
		private List<PCustomFurniture> _furniture = new List<PCustomFurniture>();
		[ProtoMember(1, Name = @"furniture", DataFormat = DataFormat.Default)]
		public List<PCustomFurniture> furniture
		{
			get
			{
			  if(_furniture == null)
			  {
				  _furniture = new List<PCustomFurniture>();
			  }
			  return _furniture;
			}
			set { _furniture = value; }
		}
		/// <summary>
		/// The name field sits between the two list properties. Only the tag numbers matter to the
		/// serializer, so it still serializes as tag 2.
		/// </summary>
		private string _name = "";
		[ProtoMember(2, IsRequired = false, Name = @"name", DataFormat = DataFormat.Default), DefaultValue("")]
		public string name
		{
			get { return _name; }
			set {_name = value;}
		}
		private List<PLabel> _labels = new List<PLabel>();
		  [ProtoMember(3, Name = @"labels", DataFormat = DataFormat.Default)]
		public List<PLabel> labels
		{
			get
			{
			  if(_labels == null)
			  {
				  _labels = new List<PLabel>();
			  }
			  return _labels;
			}
			set { _labels = value; }
		}
  		IExtension extensionObject;
  		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
  		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  	}

	/// <summary>
	/// Root message for saved favourite sets: a single repeated list of PCustomSet.
	/// </summary>
	[Serializable, ProtoContract(Name = @"PCustomFavSets")]
  	public class PCustomFavSets : IExtensible
  	{
	  	private List<PCustomSet> _sets = new List<PCustomSet>();
		  [ProtoMember(1, Name = @"sets", DataFormat = DataFormat.Default)]
		public List<PCustomSet> sets
		{
			get
			{
			  if(_sets == null)
			  {
				  _sets = new List<PCustomSet>();
			  }
			  return _sets;
			}
			set { _sets = value; }
		}
  		IExtension extensionObject;
  		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
  		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  	}

	/// <summary>
	/// A favourite element with a display name, a lot id, an optional size vector and a list of
	/// surface colours.
	/// </summary>
	[Serializable, ProtoContract(Name = @"PCustomFavElement")]
  	public class PCustomFavElement : IExtensible
  	{
  		private string _name = "";
      string _lotid = "";
  	PVector3 _size = null;
	    System.Collections.Generic.List<PSurface> _colors = new System.Collections.Generic.List<PSurface>();
  		[ProtoMember(1, IsRequired = false, Name = @"name", DataFormat = DataFormat.Default), DefaultValue("")]
  		public string name
  		{
  			get { return _name; }
  			set {_name = value;}
  		}
  		[ProtoMember(2, IsRequired = false, Name = @"lotid", DataFormat = DataFormat.Default), DefaultValue("")]
  		public string lotid
  		{
  			get { return _lotid; }
  			set {_lotid = value;}
  		}
  		[ProtoMember(3, IsRequired = false, Name = @"size", DataFormat = DataFormat.Default), DefaultValue(null)]
  		public PVector3 size
  		{
  			get { return _size; }
  			set {_size = value;}
  		}
  		[ProtoMember(4, Name = @"colors", DataFormat = DataFormat.Default)]
  		public List<PSurface> colors
  		{
  			get
  			{
  			  if(_colors == null)
  			  {
  				  _colors = new List<PSurface>();
  			  }
  			    return _colors;
  			}
  			set { _colors = value; }
  		}
  		IExtension extensionObject;
  		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
  		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  	}

	/// <summary>
	/// Integer three-component vector used for positions, rotations, sizes and normals. Components
	/// equal to 0 are not written, so the origin serializes to an empty message.
	/// </summary>
	[Serializable, ProtoContract(Name = @"PVector3")]
  	public class PVector3 : IExtensible
  	{
      int _x = 0;
      int _y = 0;
      int _z = 0;
  		/// <summary>
  		/// Components are ints encoded with ZigZag, so negative coordinates such as -250 take two
  		/// bytes instead of ten.
  		/// </summary>
  		[ProtoMember(1, IsRequired = false, Name = @"x", DataFormat = DataFormat.ZigZag), DefaultValue((int)0)]
  		public int x
  		{
  			get{ return _x;}
  			set{_x = value;}
  		}

  		[ProtoMember(2, IsRequired = false, Name = @"y", DataFormat = DataFormat.ZigZag), DefaultValue((int)0)]
  		public int y
  		{
  			get{ return _y;}
  			set{_y = value;}
  		}

  		[ProtoMember(3, IsRequired = false, Name = @"z", DataFormat = DataFormat.ZigZag), DefaultValue((int)0)]
  		public int z
  		{
  			get{ return _z;}
  			set{_z = value;}
  		}

  		IExtension extensionObject;
  		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
  		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }

		/// <summary>
		/// Compares by value. It returns true only when the argument is a PVector3 whose x, y and z
		/// all match, so (1, 2, 3) equals another (1, 2, 3). It returns false for null or any other
		/// type.
		/// </summary>
		public override bool Equals(object res)
		{
			PVector3 vr = res as PVector3;
			if (vr == null)
				return false;
			return ((vr.x == this.x) && (vr.y == this.y) && (vr.z == this.z));
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

	}

		/// <summary>
		/// Integer two-component vector with the same encoding and value-based Equals as PVector3,
		/// minus z.
		/// </summary>
		[Serializable, ProtoContract(Name = @"PVector2")]
  	public class PVector2 : IExtensible
  	{
      int _x = 0;
      int _y = 0;
  		[ProtoMember(1, IsRequired = false, Name = @"x", DataFormat = DataFormat.ZigZag), DefaultValue((int)0)]
  		public int x
  		{
  			get{ return _x;}
  			set{_x = value;}
  		}

  		[ProtoMember(2, IsRequired = false, Name = @"y", DataFormat = DataFormat.ZigZag), DefaultValue((int)0)]
  		public int y
  		{
  			get{ return _y;}
  			set{_y = value;}
  		}

  		IExtension extensionObject;
  		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
  		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }

		/// <summary>
		/// The as cast gives null for a PVector3 or any other type, so only a PVector2 with equal x
		/// and y compares equal.
		/// </summary>
		public override bool Equals(object res)
		{
			PVector2 vr = res as PVector2;
			if (vr == null)
				return false;
			return ((vr.x == this.x) && (vr.y == this.y));
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

	}

	/// <summary>
	/// A size marker between points p1 and p2, with a colour, a mirrored flag and an id.
	/// </summary>
	[Serializable, ProtoContract(Name = @"PSSize")]
  	public class PSSize : IExtensible
  	{
      PVector3 _p1 = null;
      PVector3 _p2 = null;
      PColor _color = null;
      bool _mirrored = false;
      /// <summary>
      /// -1 matches the DefaultValue below, so a marker with no assigned id writes no id and reads
      /// back as -1.
      /// </summary>
      int _id = -1;
  		[ProtoMember(1, IsRequired = false, Name = @"p1", DataFormat = DataFormat.Default), DefaultValue(null)]
  		public PVector3 p1
  		{
  			get { return _p1; }
  			set {_p1 = value;}
  		}
  		[ProtoMember(2, IsRequired = false, Name = @"p2", DataFormat = DataFormat.Default), DefaultValue(null)]
  		public PVector3 p2
  		{
  			get { return _p2; }
  			set {_p2 = value;}
  		}
  		[ProtoMember(3, IsRequired = false, Name = @"color", DataFormat = DataFormat.Default), DefaultValue(null)]
  		public PColor color
  		{
  			get { return _color; }
  			set {_color = value;}
  		}
  		[ProtoMember(4, IsRequired = false, Name = @"mirrored", DataFormat = DataFormat.Default)]
  		[DefaultValue(false)]
  		public bool mirrored
  		{
  			get { return _mirrored; }
  			set { _mirrored = value;}
  		}
  		[ProtoMember(5, IsRequired = false, Name = @"id", DataFormat = DataFormat.ZigZag), DefaultValue((int)-1)]
  		public int id
  		{
  			get { return _id; }
  			set { _id = value;}
  		}
  		IExtension extensionObject;
  		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
  		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  	}
}
