/*
 * A library bound to a team. It exposes the team's id, license and access mask, an ownership
 * string of the form TID-<id>, and merges the team's form fields into the base library's form.
 * After base initialization it applies sharing and folder-nesting limits from the current store
 * tariff and subscribes to language changes, which Dispose removes. AddCategories turns a nested
 * ArrayList of Hashtables into a Category tree.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TeamLibrary : BaseLibrary, System.IDisposable
{
    private TeamObject team;

    #region of BaseClass

    public int TeamId
    {
        // Without a team the id is 0, so Ownership reads TID-0.
        get { return team != null ? team.Id : 0; }
    }
    public string TeamLicense
    {
        get { return team != null ? team.License : ""; }
    }

    public override string Ownership
    {
        get { return $"TID-{TeamId}"; }
    }

    public override int AccesMask
    {
        // Unlike TeamId, this reads team directly and needs it to be non-null.
        get { return team.AccessMask; }
    }

    public TeamLibrary(TeamObject _team, CatalogObject catObj, SavedObjectsAPI soAPI = null) : base(catObj, soAPI)
    {
        team = _team;
    }

    public override IEnumerator Initialize()
    {
        yield return base.Initialize();
        // Runs only after base.Initialize has finished, because that is yielded first.
        Library.UpdateTariffLimits(StoreManager.Tariff.AllowShareCategory
                                 , StoreManager.Tariff.AllowShareLots
                                 , StoreManager.Tariff.AllowedNestingLevelOfUserDirectoryFolders);

        LanguageManager.OnLanguageChange += OnLanguageUpdate;
    }
    List<Category> AddCategories(object oCategories, Category parentCat,
        string tags = "", bool _isCustom = false, Library lib = null)
    {
        ArrayList categories = oCategories as ArrayList;
        // Null, non-list or empty input returns null rather than an empty list, so a leaf category
        // gets null children.
        if (categories == null || categories.Count == 0)
            return null;

        var newCats = new List<Category>();

        for (int i = 0; i < categories.Count; i++)
        {
            Hashtable hashCat = categories[i] as Hashtable;
            // Empty or non-hash entries are skipped, but the fallback caption still uses position
            // i: a third entry with no name becomes Category #3.
            if (hashCat == null || hashCat.Count == 0) continue;

            // lotsId is a comma list, so "4,9" gives onlyThisLots of "4" and "9", and an empty
            // value gives an empty list.
            string lotsOfOnly = CUtility.TryGetString(hashCat, "lotsId", "");
            Category newCat = new Category
            {
                Caption = CUtility.TryGetString(hashCat, "name", "Category #" + (i + 1)),
                id = CUtility.TryGetString(hashCat, "id", "0"),
                hidden = CUtility.TryGetBool(hashCat, "hidden", false),
                lotsCount = CUtility.TryGetInt(hashCat, "lotsCount", 0),
                onlyThisLots = string.IsNullOrEmpty(lotsOfOnly) ? new List<string>() : new List<string>(lotsOfOnly.Split(',')),
                StorageMode = Category.LotStorageMode.LocalOnlyLots,
                type = CatalogType.Mixed,
                isCustom = _isCustom,
                tags = tags,
                parent = parentCat,
                Lib = lib,
                TypesForUploading = Category.TypesAllowedForLoading.All
            };

            // Recurses into the entry's own categories with the same tags, custom flag and
            // library, making newCat their parent.
            newCat.categories = AddCategories(CUtility.TryGetValue(hashCat, "categories", null),
                                                        newCat, tags, _isCustom, lib);

            newCats.Add(newCat);
        }

        return newCats;
    }

    void OnLanguageUpdate()
    {

    }

    public void Dispose()
    {
        LanguageManager.OnLanguageChange -= OnLanguageUpdate;
    }

    protected override Dictionary<string, object> GetWForm()
    {
        var baseWform = base.GetWForm();

        foreach (var keyVal in team.GetWForm())
        {
            // Dictionary.Add throws if a team key is already in the base form.
            baseWform.Add(keyVal.Key, keyVal.Value);
        }
        return baseWform;
    }

    #endregion
}
