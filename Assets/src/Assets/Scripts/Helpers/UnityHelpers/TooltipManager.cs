/*
 * Keeps one tooltip string per MonoBehaviour. The tooltip property returns the first non-empty one
 * in the dictionary's enumeration order, or an empty string.
 */
using System.Collections.Generic;
using UnityEngine;

static public class TooltipManager
{
	static Dictionary<MonoBehaviour, string> dict = new Dictionary<MonoBehaviour, string>();

	static public string tooltip
	{
		get
		{
			foreach (var ttip in dict.Values)
			{
				if (!string.IsNullOrEmpty(ttip))
				{
					return ttip;
				}
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// Overwrites the entry for an existing component; passing an empty string effectively hides
	/// its tooltip.
	/// </summary>
	static public void SetToolTip(this MonoBehaviour mb, string ttip)
	{
		if (dict.ContainsKey(mb))
		{
			dict[mb] = ttip;
		}
		else
		{
			dict.Add(mb, ttip);
		}
	}
}
