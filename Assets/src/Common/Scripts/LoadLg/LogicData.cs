/*
 * Holds catalog data. Element is filled from a parsed Hashtable and loads its model and preview
 * lazily. Fabricator is filled from a brand or a Hashtable and loads its logo. Filters holds
 * serializable groups and items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ModelsEngine;
using UnityEngine;

#region универсальные 
//-------------------------------------------------------------------------

[System.Serializable]
public class CatalogPreview
{
	public string id;
	public Texture2D preview;
}

public class Element
{
	public string id;
	public string name;
	public string url;
	public string brandId;
	public string alias;
	public string preview;
	public string article;
	public string additional;
	public string md5;
	[NonSerialized]
	public Model sourceGO;
	/// <summary>
	/// Только id групп
	/// </summary>
	public List<string> elementsIds;
	public List<string> filters = new List<string>();
	/// <summary>
	/// Depends only on elementsIds being non-null. The constructor creates that list only when
	/// "elements" is a non-empty array or a non-empty string.
	/// </summary>
	public bool isGroup { get { return elementsIds != null; } }

	public Texture previewImage;

	public Element() { }

	public Element(Hashtable el)
	{
		// The id is unboxed as float and formatted with no decimals, so 1234 gives "1234" and a
		// missing id gives "0".
		id = ((float)CUtility.TryGetValue(el, "id", 0f)).ToString("f0");
		alias = (string)CUtility.TryGetValue(el, "alias", string.Empty);
		url = (string)CUtility.TryGetValue(el, "fileRender", string.Empty);
		md5 = (string)CUtility.TryGetValue(el, "fileRenderMd5", string.Empty);
		// The URL is chosen in this order: fileRender, then fileWeb if that is empty, then
		// fileModel, which overrides both when usePABModel is set and it is non-empty. Each md5
		// comes from the same pair as its URL.
		if (string.IsNullOrEmpty(url))
		{
			url = (string)CUtility.TryGetValue(el, "fileWeb", string.Empty);
			md5 = (string)CUtility.TryGetValue(el, "fileWebMd5", string.Empty);
		}

		if (UGlobalParameters.clientConfig.usePABModel && !string.IsNullOrEmpty((string)CUtility.TryGetValue(el, "fileModel", string.Empty)))
		{
			url = (string)CUtility.TryGetValue(el, "fileModel", string.Empty);
			md5 = (string)CUtility.TryGetValue(el, "fileModelMd5", string.Empty);
		}

		name = (string)CUtility.TryGetValue(el, "name", string.Empty);
		preview = (string)CUtility.TryGetValue(el, "preview", string.Empty);
		additional = (string)CUtility.TryGetValue(el, "additional", string.Empty);
		article = (string)CUtility.TryGetValue(el, "article", string.Empty);

		// A store-specific article replaces the default one only when the "articles" table has a
		// key for the current StoreId.
		if (!string.IsNullOrEmpty(ProfileManager.StoreId))
		{
			var hash = CUtility.TryGetHash(el, "articles");
			if (hash != null && hash.ContainsKey(ProfileManager.StoreId))
			{
				article = hash[ProfileManager.StoreId].ToString();
			}
		}

		filters = new List<string>();
		var filtersString = (string)CUtility.TryGetValue(el, "filters", string.Empty);
		if (!string.IsNullOrEmpty(filtersString))
		{
			// The split is on commas with no trimming, so "3, 4" gives "3" and " 4".
			filters.AddRange(filtersString.Split(','));
		}
		// brandId is read from the same "additional" key as additional.
		brandId = (string)CUtility.TryGetValue(el, "additional", string.Empty);

		// "elements" is either a list of tables or a comma-separated string. An empty list leaves
		// elementsIds null, and the string form is then not tried.
		var array = CUtility.TryGetValue(el, "elements", null) as ArrayList;
		if (array != null && array.Count > 0)
		{
			elementsIds = new List<string>();
			for (int i = 0; i < array.Count; i++)
			{
				var hash = array[i] as Hashtable;
				if (hash != null)
				{
					var p_id = ((float)CUtility.TryGetValue(hash, "id", 0f)).ToString("f0");
					// Children whose id is missing come out as "0" and are skipped.
					if (p_id != "0")
					{
						elementsIds.Add(p_id);
					}
				}
			}

			FabricatorManager.AddListElements(array);
		}
		else if (array == null)
		{
			string strV = CUtility.TryGetValue(el, "elements", string.Empty).ToString();
			if (!string.IsNullOrEmpty(strV))
			{
				elementsIds = new List<string>();
				elementsIds.AddRange(strV.Split(','));
			}
		}
	}

	/// <summary>
	/// Copies the id lists into new lists but shares sourceGO and previewImage. The copy's filters
	/// is never null.
	/// </summary>
	public Element Clone()
	{
		Element newEl = new Element();
		newEl.additional = additional;
		newEl.alias = alias;
		newEl.article = article;
		newEl.brandId = brandId;
		
		if (elementsIds != null)
		{
			newEl.elementsIds = new List<string>();
			newEl.elementsIds.AddRange(elementsIds.ToArray());
		}
		
		newEl.filters = new List<string>();
		
		if (filters != null)
		{
			newEl.filters.AddRange(filters.ToArray());
		}

		newEl.id = id;
		newEl.name = name;
		newEl.preview = preview;
		newEl.previewImage = previewImage;
		newEl.sourceGO = sourceGO;
		newEl.url = url;
		newEl.md5 = md5;

		return newEl;
	}

	/// <summary>
	/// Loads only when no model is cached. The callback stores the result, and if it is still null
	/// an error is logged.
	/// </summary>
	public IEnumerator LoadObject()
	{
		if (sourceGO == null)
		{
			yield return LoadManager.LoadObject(url, md5, (ModelsEngine.Model obj) => { sourceGO = obj; });
			if(sourceGO == null)
			{
				UnityEngine.Debug.LogError("Model of element " + id + " is null. Need update to PAB.");
				yield break;
			}
		}
		else
		{
			// Even when the model is already present, one frame is yielded.
			yield return null;
		}
	}

	public IEnumerator LoadPreview()
	{
		if (previewImage == null)
		{
			bool end = false;
			// With no preview URL, this ends at once and previewImage stays null.
			if (string.IsNullOrEmpty(preview))
			{
				yield break;
			}

			CommonHelper.RunCoroutine(LoadManager.LoadGUITexture(preview, (Texture obj) => { previewImage = obj; }), () => { end = true; });

			while (!end)
			{
				yield return null;
			}
		}
		else
		{
			yield return null;
		}
	}
}

public class Fabricator
{
	public string id = "0";
	public string name;
	public string webSite;
	public string logoUrl;
	public string description;
	public List<string> alt_names;

	public Texture logoImage;

	public Fabricator() { }

	public Fabricator(brand f)
	{
		id = f.id;
		name = f.name;
		webSite = f.www;
		logoUrl = f.logo;
		description = f.description;
	}

	public Fabricator(Hashtable f)
	{
		// Missing keys give "0" for id and empty strings for the other fields.
		id = CUtility.TryGetValue(f, "id", "0").ToString();
		name = CUtility.TryGetValue(f, "name", "").ToString();
		webSite = CUtility.TryGetValue(f, "www", "").ToString();
		logoUrl = CUtility.TryGetValue(f, "logo", "").ToString();
		description = CUtility.TryGetValue(f, "description", "").ToString();
		var alternames = CUtility.TryGetArray(f, "alt_names");
		if (alternames != null)
		{
			alt_names = new List<string>();
			for (int i = 0; i < alternames.Count; i++)
			{
				// Each alternative name is cast to string.
				alt_names.Add((string)alternames[i]);
			}
		}
	}

	/// <summary>
	/// Unlike Element's loaders, this reloads each time it is called. The texture is marked as a
	/// GUI texture when it arrives, and the caller waits on the end flag.
	/// </summary>
	public IEnumerator LoadLogo()
	{
		if (string.IsNullOrEmpty(logoUrl))
		{
			yield break;
		}

		bool end = false;
		CommonHelper.RunCoroutine(LoadManager.LoadTexture(logoUrl, (Texture tex) => 
		{
			logoImage = tex;
			LoadManager.MarkTextureAsGUITexture(tex);
		}), () => { end = true; });
		while (!end)
		{
			yield return null;
		}
	}
}
//--------------------------Filters----------------------------

[System.Serializable]
public class Filters
{
	[System.Serializable]
	public class group
	{
		public int id;
		public string name;
		public bool hidden;
	}

	[System.Serializable]
	public class item
	{
		public string id = "0";
		public string alias = string.Empty;
		public int groupsId;
		public string name;
		public string relatedFilterId;
		/// <summary>
		/// check and enabled are runtime-only flags kept out of serialization.
		/// </summary>
		[NonSerialized]
		public bool check = false;
		[NonSerialized]
		public bool enabled = false;
	}

	public List<group> groups;
	public List<item> items;
}
#endregion
