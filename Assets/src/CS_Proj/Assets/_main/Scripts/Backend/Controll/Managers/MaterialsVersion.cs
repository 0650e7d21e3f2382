/*
 * Picks the materials version in priority order: the current flat's "materialsVersion" option when
 * a flat is open and the value is at least 0, then the tariff's "editor.materialsVersion", then
 * DefaultCatalogVersion. For example, project -1 and tariff 3 give 3.
 */
using System.Collections.Generic;

public static class MaterialsVersion
{
	public static int CurrentVersion
	{
		get
		{
			int res = -1;
			int storeVersion = StoreManager.Tariff.GetOption("editor.materialsVersion", -1);
			int projectVersion = ProjectsManager.CurrentFlat != null ? ProjectsManager.CurrentFlat.GetOption("materialsVersion", -1) : -1;
			if (res >= 0)
			{
				return res;
			}
			else if (projectVersion >= 0)
			{
				return projectVersion;
			}
			else if (storeVersion >= 0)
			{
				return storeVersion;
			}
			else
			{
				return DefaultCatalogVersion;
			}
		}
	}

	public static int DefaultCatalogVersion { get; set; }

	public static List<int> MaterialsListVersions { get; private set; }

	/// <summary>
	/// The list is created on first use, and ver is added through AddIfNotContains.
	/// </summary>
	public static void AddVersion(int ver)
	{
		if (MaterialsListVersions == null)
		{
			MaterialsListVersions = new List<int>();
		}
		MaterialsListVersions.AddIfNotContains(ver);
	}

	public static bool Inited;
}
