/*
 * Extends the base library with the user's own catalog. After InitLibrary builds the base
 * categories, InitializeFavAndRecentlyAndCommon rebuilds the Favorite and Recently categories from
 * comma-separated lot-id lists kept in profile settings. The add and remove methods keep those
 * saved lists and the categories in step. Favorite ids that failed to resolve at load time are
 * held in pendingFavIds and merged into every later save. Category icons are fetched per alias
 * into a dictionary, and a language-change handler retranslates captions until Dispose
 * unsubscribes it.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

using System.Linq;
using System;

public class UserLibrary : BaseLibrary, IDisposable
{
    public Category Favorite { get; private set; }
    public Category Recently { get; private set; }

    public Category Textures { get; private set; }
    public Category Models { get; private set; }
    public Category Designs { get; private set; }
    public Category Groups { get; private set; }

    public bool UserCatalogLimitsInited { get; private set; }

    /// <summary>
    /// Each count is 0 while its underlying list is still null.
    /// </summary>
    public int GroupLotsCount { get { return userLotGroups == null ? 0 : userLotGroups.Count; } }
    public int TexturesLotsCount { get { return userTextures == null ? 0 : userTextures.Count; } }
    public int ModelsLotsCount { get { return userModels == null ? 0 : userModels.Count; } }
    public int DesignsLotsCount { get { return userDesigns == null ? 0 : userDesigns.Count; } }

    public override string Ownership => catalogObject?.UserOwnership;
    public override int AccesMask => 268435455;

    public UserLibrary(CatalogObject catObj, SavedObjectsAPI soAPI) : base(catObj, soAPI) { }

    public IEnumerator InitializeFavAndRecentlyAndCommon()
    {
        yield return InitFavorites();
        yield return InitRecently();
    }

    /// <summary>
    /// Retranslates every library category from its caption key, then the shared categories when
    /// they exist, then the two standalone categories and the root caption.
    /// </summary>
    void OnLanguageUpdate()
    {
        foreach (var c in Library.categories)
            c.UpdateCaptionTranslate();
        
        if (SharedObjects != null && SharedObjects.categories != null)
        {
            SharedObjects.Caption = LanguageManager.GetTranslateWord("shared objects");
            foreach (var c in SharedObjects.categories)
                c.UpdateCaptionTranslate();
        }

        Favorite.UpdateCaptionTranslate();
        Recently.UpdateCaptionTranslate();
        Library.Caption = LanguageManager.GetTranslateWord("my catalog");
    }

    /// <summary>
    /// Builds a custom, filterless category that is hidden from the root. The caption is translated
    /// now, and the key is kept so OnLanguageUpdate can retranslate it later. With addToLibrary
    /// false, the category is returned without being registered in Library; Favorite and Recently
    /// are built this way.
    /// </summary>
    private Category AddCategory(string _id, CatalogType _type, string captionKey, bool addToLibrary = true, Category.TypesAllowedForLoading typesForUpoading = Category.TypesAllowedForLoading.None, bool readOnly = false)
    {
        var cat = new Category
        {
            id = _id,
            filters = null,
            isCustom = true,
            dontShowInRoot = true,
            type = _type,
            Caption = LanguageManager.GetTranslateWord(captionKey),
            CaptionKey = captionKey,
            TypesForUploading = typesForUpoading,
            ReadOnly = readOnly,
        };

        if (addToLibrary)
            Library.AddCategory(cat, true);
        return cat;
    }

    public override void InitLibrary(ArrayList arCategories, ArrayList arCategoriesExternal = null)
    {
        // The external categories are dropped: null is always passed to the base, whatever
        // arCategoriesExternal holds.
        base.InitLibrary(arCategories, null);

        // Favorite and Recently exist right after this call. InitFavorites and InitRecently later
        // replace them with fresh instances.
        Favorite = AddCategory("favs", CatalogType.GroupFurniture, "118_favourite", false);
        Favorite.SetOption("isFavorite", true);
        Recently = AddCategory("recently", CatalogType.Mixed, "recently_catalog", false);

        // The handler sits on a static event, so it keeps this library reachable until Dispose
        // removes it.
        LanguageManager.OnLanguageChange += OnLanguageUpdate;
    }

    private Dictionary<string, Texture> dictIcons;

	public Dictionary<string, Texture> UserCategoryIcons => dictIcons;

	public IEnumerator InitIcons(string baseUrl, string[] aliases)
	{
		// The dictionary is recreated on every call, so earlier icons are dropped. It stays empty
		// when aliases or baseUrl is missing.
		dictIcons = new Dictionary<string, Texture>();

		if (aliases == null || string.IsNullOrEmpty(baseUrl))
			yield break;

		foreach (var alias in aliases)
		{
			Texture tex = null;
			// Icons load one after another from baseUrl plus alias.png. When a load yields no
			// texture, tex stays null and that alias is simply absent from the dictionary.
			yield return LoadManager.LoadGUITexture(WWWHelper.CombineUrl(baseUrl, alias + ".png"), (res) => { tex = res; });

            if (tex != null)
				dictIcons.Add(alias, tex);
		}
	}

	public Texture GetCategoryIconByAlias(string alias)
	{
		if (dictIcons == null)
			return null;

		// Returns null both before InitIcons has run and for an alias whose icon did not load.
		return dictIcons.ContainsKey(alias) ? dictIcons[alias] : null;
	}

    public void Dispose()
    {
        LanguageManager.OnLanguageChange -= OnLanguageUpdate;
    }

    public IEnumerator InitRecently()
    {
        // Recently is rebuilt from scratch on each call; only the saved id list carries over.
        Recently = AddCategory("recently", CatalogType.Mixed, "recently_catalog", false);
        Recently.lots = new List<Lot>();

        if (ProfileManager.HasSettings(ProfileManager.RecentlyLotsIdsSettingName))
        {
            var ids = ProfileManager.GetSetting(ProfileManager.RecentlyLotsIdsSettingName, "");
            if (!string.IsNullOrEmpty(ids))
            {
                var ss = ids.Split(',');
                if (ss != null && ss.Length > 0)
                {
                    // Resolves at most 200 ids, unsorted. The callback walks the saved ids in
                    // stored order, so the newest-first order is kept. An error callback does
                    // nothing, which leaves Recently empty.
                    yield return catalogObject.FindLotsByIdsLimit(new List<string>(ss),
                        sres =>
                        {
                            for (int i = 0; i < ss.Length; i++)
                            {
                                Recently.lots.AddIfNotNull(sres.GetLotById(ss[i]));
                            }
                        },
                        errId =>
                        {
                        }, 200, SortingType.Unsorting);
                }
            }
        }
    }

    /// <summary>
    /// Keeps the saved list newest-first and capped at 52 entries. A lot already present stays
    /// where it is and nothing is saved. Otherwise its id goes to the front, and past 52 entries
    /// the last one is removed from both the list and the category. An empty setting splits into
    /// one empty entry, which stays at the end and counts toward the cap.
    /// </summary>
    public void AddToRecently(Lot l)
    {
        if (Recently == null || l == null)
            return;

        var ids = ProfileManager.GetSetting(ProfileManager.RecentlyLotsIdsSettingName, "");
        var ss = new List<string>(ids.Split(','));
        if (ss.Contains(l.id))
        {
            return;
        }

        ss.Insert(0, l.id);

        string removedIds = "";
        if (ss.Count > 52)
        {
            removedIds = ss[ss.Count - 1];
            ss.RemoveAt(ss.Count - 1);
        }

        ids = string.Join(",", ss);

        Recently.AddLot(l, true, true);


        if (!string.IsNullOrEmpty(removedIds))
            Recently.RemoveLotById(removedIds, true);

        ProfileManager.SetSetting(ProfileManager.RecentlyLotsIdsSettingName, ids);
    }

    /// <summary>
    /// Once Favorite exists, l must not be null, because l.id is read.
    /// </summary>
    public bool HasInFavorites(Lot l)
    {
        if (Favorite == null)
            return false;

        return Favorite.HasLot(l.id);
    }

    public void AddToFavorites(Lot l)
    {
        if (Favorite == null)
            return;

        Favorite.AddLot(l, true, true);

        // Rewrites the whole favorites setting from the category's current lots after each change.
        UpdateFavorites(Favorite.lots);
    }

    public override void RemoveFromFavorites(Lot l)
    {
        if (Favorite == null)
            return;

        Favorite.RemoveLot(l);
        // The id is also dropped from the unresolved list; otherwise UpdateFavorites would union
        // it back in and the removal would not persist.
        pendingFavIds?.Remove(l.id);

        UpdateFavorites(Favorite.lots);
    }

    private List<string> pendingFavIds;

    void UpdateFavorites(List<Lot> favLots)
    {
        // The union puts unresolved ids first and removes duplicates. For example, pending [a,b]
        // and lots [b,c] are saved as "a,b,c".
        var favIds = string.Join(",", (pendingFavIds ?? new List<string>()).Union(favLots.Select(l => l.id)));


        ProfileManager.SetSetting(ProfileManager.FavoritesLotsIdsSettingName, favIds);

        // compatibility
        if (ProfileManager.HasSettings("favourite_lots"))
            ProfileManager.RemoveSetting("favourite_lots");
    }

    public IEnumerator InitFavorites()
    {
        // Rebuilds Favorite from the stored ids in the same way as InitRecently. On a failed
        // lookup, though, all saved ids go into pendingFavIds so that the next save keeps them.
        Favorite = AddCategory("favs", CatalogType.GroupFurniture, "118_favourite", false);
        Favorite.SetOption("isFavorite", true);
        Favorite.lots = new List<Lot>();

        if (ProfileManager.HasSettings(ProfileManager.FavoritesLotsIdsSettingName))
        {

            var favIds = ProfileManager.GetSetting(ProfileManager.FavoritesLotsIdsSettingName, "");
            if (!string.IsNullOrEmpty(favIds))
            {
                var ss = favIds.Split(',');
                if (ss != null && ss.Length > 0)
                {
                    yield return catalogObject.FindLotsByIdsLimit(new List<string>(ss),
                        sres =>
                        {
                            for (int i = 0; i < ss.Length; i++)
                            {
                                Favorite.lots.AddIfNotNull(sres.GetLotById(ss[i]));
                            }
                        },
                        errId =>
                        {
                            pendingFavIds = new List<string>(ss);
                        }, 200, SortingType.Unsorting);
                }
            }
        }

    }
}
