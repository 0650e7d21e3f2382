/*
 * Holds the client's feature switches, layout sizes, links and file-format choice. The
 * parameterless constructor leaves every field at its initializer value, or at false when it has
 * none, and keeps no source table. The Hashtable constructor reads each setting through CUtility,
 * passing a string or typed fallback for absent keys, and keeps the table so that
 * HasSettingsByName can later tell keys that were supplied apart from fallbacks.
 */
using UnityEngine;
using System.Collections;

public class ClientConfig{
	public bool showPROThings;
	public bool addSizesToPlan;
	public bool autoexportPlanOnSave;
	public bool autoexportEstimateOnSave;

	public bool showWidgetPanel;
	public bool autoScalePlanSize;
	public bool showFloorsMenu;
	public bool disableRenderPrice;
	public bool canAddGroupLot;
	public bool searchOnlyRelatedLots;
	public bool showNewModelLoader;
	public bool allowCreatePopIA;
	public bool showBannersInWebUI;
	public bool cabinetInsideStandelon;
	public bool openModelDialogOnWebgl;
	public bool disableHelpButton;
	public bool useNewModelLoader;
	/// <summary>
	/// Set only by the Hashtable constructor, so it stays null for a default-constructed config and
	/// also when the setting is empty.
	/// </summary>
	public string[] ModelExtensions  { get; private set; }

	/// <summary>
	/// Leaves data null, so HasSettingsByName returns false for every name on this instance.
	/// </summary>
	public ClientConfig()
	{



	}

	public bool showProjectButton = true;
	public bool showRenderOptions = true;
	public int planHeight = 1920;
	public int planWidth = 2560;


	public bool showSaveAsButton = true;
	public bool showSaveButton = true;
	public bool showExport = true;
	public bool showFilters = true;

	public string tutorialsLink = "https://www.youtube.com/channel/example-channel/featured";
	public bool showTutorials = true;
	public bool showDailyAdvice = true;
	public string renderAdditionalString = string.Empty;
	public ProjectFileFormat projectFileFormat = ProjectFileFormat.XML;
	public bool show2DWallsSizes=true;
	public bool showApllyZeroPayWindow =true;
	public bool showExportEstimateButton =true;
	public string popiaPreviewLink = "";
	public string educationButtonsLink = "";
	public string educationInstructionsLink = "";
	public string educationVideosLink = "";
	public string agreementsLink = "";
	public string interfaceHelperKeys = "";
	public bool usePABModel = true;
	public bool allowWebglModelLoader = true;
	/// <summary>
	/// Kept after construction only so that HasSettingsByName can query the keys that were
	/// supplied.
	/// </summary>
	System.Collections.Hashtable data;

	/// <summary>
	/// The fallbacks here do not always match the field initializers. For example, usePABModel and
	/// allowWebglModelLoader fall back to false, and projectFileFormat falls back to "Binary",
	/// although their initializers are true, true and XML.
	/// </summary>
	public ClientConfig(System.Collections.Hashtable _data)
	{
		data = _data;

		// bool.Parse accepts only "True" or "False", in any case. Any other text throws a
		// FormatException, and a non-string value that "as string" turns into null throws an
		// ArgumentNullException, so a single bad entry aborts the whole constructor.
		showPROThings = bool.Parse (CUtility.TryGetValue (data, "showPROThings", "True")as string) ;
		showProjectButton = bool.Parse (CUtility.TryGetValue (data, "showProjectButton", "True")as string) ;
		showRenderOptions = bool.Parse (CUtility.TryGetValue (data, "showRenderOptions", "True")as string) ;
		// int.Parse throws on non-numeric text such as "1920px".
		planHeight = int.Parse(CUtility.TryGetValue(data ,"planHeight" ,"1920") as string);
		planWidth = int.Parse(CUtility.TryGetValue(data ,"planWidth" ,"2560") as string);
		addSizesToPlan = bool.Parse(CUtility.TryGetValue (data, "addSizesToPlan", "False") as string);
		autoexportPlanOnSave = bool.Parse(CUtility.TryGetValue (data, "autoexportPlanOnSave", "False") as string);
		showWidgetPanel = bool.Parse(CUtility.TryGetValue (data, "showWidgetPanel", "False") as string);
		autoScalePlanSize = bool.Parse(CUtility.TryGetValue (data, "autoScalePlanSize", "False") as string);
		showSaveAsButton = bool.Parse (CUtility.TryGetValue (data, "showSaveAsButton", "True")as string) ;
		showSaveButton = bool.Parse (CUtility.TryGetValue (data, "showSaveButton", "True")as string) ;
		showExport = bool.Parse (CUtility.TryGetValue (data, "showExport", "True")as string) ;
		showFilters = bool.Parse (CUtility.TryGetValue (data, "showFilters", "True")as string) ;
		// Field initializers run before the constructor body, so the fallback here is the
		// initializer's value.
		tutorialsLink = CUtility.TryGetValue (data, "tutorialsLink", tutorialsLink) as string;
		showTutorials = bool.Parse(CUtility.TryGetValue (data, "showTutorials", "True") as string);
		showDailyAdvice = bool.Parse(CUtility.TryGetValue (data, "showDailyAdvice", "True") as string);
		showFloorsMenu =  bool.Parse( CUtility.TryGetValue (data, "showFloorsMenu", "False") as string);
		disableRenderPrice = bool.Parse( CUtility.TryGetValue (data, "disableRenderPrice", "False") as string);
		renderAdditionalString =  CUtility.TryGetValue (data, "renderAdditionalString", string.Empty) as string;
		// Enum.Parse matches names case-sensitively and throws on an unknown name.
		projectFileFormat = (ProjectFileFormat) System.Enum.Parse(typeof(ProjectFileFormat), CUtility.TryGetValue(data, "projectFileFormat", "Binary") as string);
		show2DWallsSizes= bool.Parse (CUtility.TryGetValue (data, "show2DWallsSizes","True")as string);
		canAddGroupLot= bool.Parse(CUtility.TryGetValue(data ,"canAddGroupLot" ,"False") as string);
		showApllyZeroPayWindow = bool.Parse (CUtility.TryGetValue (data, "showApllyZeroPayWindow", "True") as string);
		autoexportEstimateOnSave =bool.Parse(CUtility.TryGetValue(data ,"autoexportEstimateOnSave","False") as string);
		showExportEstimateButton = CUtility.TryGetBool(data, "showExportEstimateButton", true);
		searchOnlyRelatedLots = CUtility.TryGetBool(data, "searchOnlyRelatedLots", false);
		showNewModelLoader = CUtility.TryGetBool(data, "showNewModelLoader", false);
		allowCreatePopIA = CUtility.TryGetBool(data, "allowCreatePopIA", false);
		showBannersInWebUI = CUtility.TryGetBool(data, "showBannersInWebUI", false);
		popiaPreviewLink = CUtility.TryGetValue(data, "popiaPreviewLink", popiaPreviewLink) as string;
		openModelDialogOnWebgl = CUtility.TryGetBool(data, "openModelDialogOnWebgl", false);
		educationButtonsLink = CUtility.TryGetString(data, "educationButtonsLink", "");
		educationInstructionsLink = CUtility.TryGetString(data, "educationInstructionsLink", "");
		educationVideosLink = CUtility.TryGetString(data, "educationVideosLink", "");
		agreementsLink = CUtility.TryGetString(data, "agreementsLink", "");
		usePABModel = CUtility.TryGetBool(data, "usePABModel", false);
		disableHelpButton = CUtility.TryGetBool(data, "disableHelpButton", false);
		// The key is "interface.helper.keys", not the field name.
		interfaceHelperKeys = CUtility.TryGetString(data, "interface.helper.keys", "");
		// Split always returns at least one element. For "fbx,obj" it gives ["fbx","obj"], while
		// an empty string gives [""], which the next line turns into null. Entries are not
		// trimmed, so "fbx, obj" keeps " obj".
		string[] values = CUtility.TryGetString(data, "modelExtensions", "").Split(',');
		ModelExtensions = values != null && values.Length > 0 && !string.IsNullOrEmpty(values[0]) ? values : null;
		useNewModelLoader = CUtility.TryGetBool(data, "useNewModelLoader", false);
		allowWebglModelLoader = CUtility.TryGetBool(data, "allowWebglModelLoader", false);
	}

	/// <summary>
	/// Returns true when the key was present in the source table, whatever its value.
	/// Hashtable.ContainsKey throws when name is null.
	/// </summary>
	public bool HasSettingsByName(string name)
	{
		if (data == null)
		{
			return false;
		}
		return data.ContainsKey(name);
	}
}
