/*
 * Wraps a UI element that marks a locked feature: Check hides it when the feature is unlocked and
 * shows it otherwise. A click sends an analytics event and opens the quick store with the locked
 * goods id and the banner alias.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class UITLockedElement
{
	public string key { get; private set; }

	private string bannerAlias = string.Empty;
	private VisualElement element;

	public UITLockedElement() { }
	public UITLockedElement(VisualElement _element, string _key, string _bannerAlias = "")
	{
		element = _element;
		key = _key;
		bannerAlias = _bannerAlias;
		element.AddManipulator(new Clickable(OnClick));
	}

	public bool Check(bool unlocked)
	{
		// The parameterless constructor leaves element null, so Check returns false and changes
		// nothing; true means visibility was applied.
		if(element == null)
			return false;

		element.SetVisible(!unlocked);
		return true;
	}

	#region События
	private void OnClick()
	{
		AnalyticsManager.CustomEvent("project_event", "locked_feature", UGlobalParameters.ProjectId, bannerAlias, "feature_click");

		UIAPI.OpenQuickStore(StoreManager.Tariff.LockedGoodsId, bannerAlias);
	}
	#endregion
}
