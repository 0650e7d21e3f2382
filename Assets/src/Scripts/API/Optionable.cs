/*
 * Holds named options in a Hashtable that stays null until first written. Every getter falls back
 * to its default when no table exists, or to null for the Hashtable and ArrayList lookups.
 * Otherwise it hands the key lookup and type conversion to CUtility. Every setter creates the
 * table on demand before handing the write to CUtility.
 */
using System.Collections;
using UnityEngine;

public class Optionable {

	/// <summary>
	/// May be assigned directly; null is valid and means no options are set.
	/// </summary>
	public Hashtable options;

	#region Check Option Methods
	/// <summary>
	/// Returns false for a missing table rather than throwing.
	/// </summary>
	public bool HasOption(string nameOption) {
		if (options == null) {
			return false;
		}
		return options.ContainsKey(nameOption);
	}
	#endregion

	#region Get Option Methods
	public string GetOption(string nameOption, string def) {
		if (options == null) {
			return def;
		}
		return CUtility.TryGetString(options, nameOption, def);
	}

	public bool GetOption(string nameOption, bool def) {
		if (options == null) {
			return def;
		}
		return CUtility.TryGetBool(options, nameOption, def);
	}

	public int GetOption(string nameOption, int def) {
		if (options == null) {
			return def;
		}
		return CUtility.TryGetInt(options, nameOption, def);
	}

	public float GetOption(string nameOption, float def) {
		if (options == null) {
			return def;
		}
		return CUtility.TryGetFloat(options, nameOption, def);
	}

	public Hashtable GetOption(string nameOption) {
		if (options == null) {
			return null;
		}
		return CUtility.TryGetHash(options, nameOption);
	}

	/// <summary>
	/// Named GetOptionA because its parameter list matches the Hashtable overload, and C# cannot
	/// overload on return type alone.
	/// </summary>
	public ArrayList GetOptionA(string nameOption) {
		if (options == null) {
			return null;
		}
		return CUtility.TryGetArray(options, nameOption);
	}
	#endregion

	#region Set Option Methods
	public void SetOption(string nameOption, string val) {
		if (options == null) {
			options = new Hashtable();
		}
		CUtility.TrySetValue(options, nameOption, val);
	}

	public void SetOption(string nameOption, bool val) {
		if (options == null) {
			options = new Hashtable();
		}
		CUtility.TrySetValue(options, nameOption, val);
	}

	public void SetOption(string nameOption, int val) {
		if (options == null) {
			options = new Hashtable();
		}
		CUtility.TrySetValue(options, nameOption, val);
	}

	public void SetOption(string nameOption, float val) {
		if (options == null) {
			options = new Hashtable();
		}
		CUtility.TrySetValue(options, nameOption, val);
	}

	public void SetOption(string nameOption, Hashtable val) {
		if (options == null) {
			options = new Hashtable();
		}
		CUtility.TrySetValue(options, nameOption, val);
	}

	public void SetOption(string nameOption, ArrayList val) {
		if (options == null) {
			options = new Hashtable();
		}
		CUtility.TrySetValue(options, nameOption, val);
	}
	#endregion
}
