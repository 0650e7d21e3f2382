/*
 * Gives live search suggestions. InitDictionary flattens the visible catalog category tree into
 * id/caption pairs and stores the caller's filter pairs. CollectItemsByString then fills four
 * lists (brands, categories, values, filters) with case-insensitive substring matches and raises
 * OnLiveSearchChange with them. The same list objects are cleared and refilled on every search, so
 * references kept from an earlier call show the new results.
 */
using System;
using System.Collections.Generic;

public class LiveSearchObject
{
	/// <summary>
	/// btnCount is the total number of slots for values and categories; btnCategoryCount caps both
	/// categories and brands.
	/// </summary>
	private const int btnCount = 7;
	private const int btnCategoryCount = 3;

	string[] dictionary;
	KeyValuePair<string, string>[] categoryDictionary;
	KeyValuePair<string, string>[] filterDictionary;
	public Action<
		List<string>, 
		List<KeyValuePair<string,string>>, 
		List<KeyValuePair<string, string>>, 
		List<KeyValuePair<string, string>>> OnLiveSearchChange;

	public void InitDictionary(KeyValuePair<string, string>[] _filterDictionary, CatalogObject catObj)
	{
		var cat = CollectLivesearchCategories(catObj);
		filterDictionary = _filterDictionary;
		// Null inputs become empty arrays, so later searches can index them without null checks.
		if (filterDictionary == null)
			filterDictionary = new KeyValuePair<string, string>[0];
		categoryDictionary = cat;

		if (categoryDictionary == null)
			categoryDictionary = new KeyValuePair<string, string>[0];
		DevDebug.Log(string.Format("loaded {0} filters, {1} categories", filterDictionary.Length, categoryDictionary.Length));
	}

	private KeyValuePair<string, string>[] CollectLivesearchCategories(CatalogObject catrObj)
	{
		// Hidden libraries are skipped except the one named by the catalog.mainLibrary option,
		// which defaults to 0.
		int mainLibraryId = catrObj != null ? catrObj.Options.GetOption("catalog.mainLibrary", 0) : 0;

		List<KeyValuePair<string, string>> dict = new List<KeyValuePair<string, string>>();
		if(catrObj == null || catrObj.Libraries == null)
		{
			return dict.ToArray();
		}
		foreach(Library l in catrObj.Libraries)
		{
			if (l.Hidden && l.id != mainLibraryId)
				continue;

			CollectLivesearchCategories(l, ref dict);
		}
		return dict.ToArray();
	}

	private void CollectLivesearchCategories(Library lib, ref List<KeyValuePair<string, string>> dict)
	{
		if (lib.categories != null)
		{
			foreach (var c in lib.categories)
			{
				if (c.hidden)
					continue;
				CollectLivesearchCategories(c, ref dict);
			}
		}
	}

	/// <summary>
	/// A hidden category drops its whole subtree. Visible ones are added before their children,
	/// giving a depth-first order.
	/// </summary>
	private void CollectLivesearchCategories(Category cat, ref List<KeyValuePair<string, string>> dict)
	{
		if (cat.hidden)
			return;

		dict.Add(new KeyValuePair<string, string>(cat.id, cat.Caption));
		if (cat.categories != null)
		{
			foreach (var c in cat.categories)
			{
				CollectLivesearchCategories(c, ref dict);
			}
		}
	}

	List<string> foundValues = new List<string>();
	List<KeyValuePair<string, string>> foundCategories = new List<KeyValuePair<string, string>>();
	List<KeyValuePair<string, string>> foundFilters = new List<KeyValuePair<string, string>>();
	List<KeyValuePair<string, string>> foundBrands = new List<KeyValuePair<string, string>>();

	public List<string> FoundValues
	{
		get { return foundValues; }
	}

	public List<KeyValuePair<string, string>> FoundCategories
	{
		get { return foundCategories; }
	}

	public List<KeyValuePair<string, string>> FoundFilters
	{
		get { return foundFilters; }
	}

	public List<KeyValuePair<string, string>> FoundBrands
	{
		get { return foundBrands; }
	}

	/// <summary>
	/// val must not be null; both sides are lowercased before comparing.
	/// </summary>
	public void CollectItemsByString(string val)
	{
		string valLow = val.ToLower();

		DevDebug.Log("Get items by " + val + "(" + valLow + ")");

		foundValues.Clear();
		foundCategories.Clear();
		foundFilters.Clear();
		foundBrands.Clear();

		if (FabricatorManager.Fabricators != null)
		{

			List<Fabricator> ll = new List<Fabricator>();

			foreach (var fab in FabricatorManager.Fabricators)
			{
				// limit brands count
				if (ll.Count >= btnCategoryCount)
					break;

				// A brand matches on its name first, otherwise on any alternate name, and the
				// search stops once three brands are found.
				if (fab.name.ToLower().Contains(valLow))
				{
					ll.AddIfNotContains(fab);
					continue;
				}
				if (fab.alt_names != null)
				{
					for (int i = 0; i < fab.alt_names.Count; i++)
					{
						if (fab.alt_names[i].ToLower().Contains(valLow))
						{
							ll.AddIfNotContains(fab);
							break;
						}
					}
				}
			}

			for (int i = 0; i < ll.Count; i++)
			{
				foundBrands.Add(new KeyValuePair<string,string>(ll[i].id, ll[i].name));
			}
		}

		if (categoryDictionary != null)
		{
			for (int i = 0; i < categoryDictionary.Length; i++)
			{
				if (categoryDictionary[i].Value.ToLower().Contains(valLow))
				{
					foundCategories.Add(categoryDictionary[i]);
				}
				// Only the first three matches in tree order are kept; they are then sorted by
				// where the match starts, so for "lamp", "Lamps" (index 0) comes before "Floor
				// lamps" (index 6).
				if (foundCategories.Count >= btnCategoryCount)
					break;
			}
		}

		foundCategories.Sort((a, b) => a.Value.ToLower().IndexOf(valLow).CompareTo(b.Value.ToLower().IndexOf(valLow)));

		if (dictionary != null)
		{
			for (int i = 0; i < dictionary.Length; i++)
			{
				if (dictionary[i].ToLower().Contains(valLow))
				{
					foundValues.Add(dictionary[i]);
				}
				// Values fill the slots that categories left free: with 3 categories, at most 4
				// values.
				if (foundValues.Count >= (btnCount - foundCategories.Count))
					break;
			}
		}else if (filterDictionary != null)
		{
			for (int i = 0; i < filterDictionary.Length; i++)
			{
				if (filterDictionary[i].Value.ToLower().Contains(valLow))
				{
					foundFilters.Add(filterDictionary[i]);
				}
			}
		}
		if(OnLiveSearchChange != null)
			OnLiveSearchChange(foundValues, foundCategories, foundFilters, foundBrands);
	}
}
