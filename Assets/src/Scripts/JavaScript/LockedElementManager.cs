/*
 * Tracks which features the current tariff unlocks and keeps lock overlays on UI Toolkit elements
 * in step with the store. A key is first checked against checkers registered through
 * AddFeatureChecker, and otherwise against built-in tariff rules chosen by its prefix. BindElement
 * attaches an overlay panel, registers it and checks it at once; the first bind subscribes
 * CheckElements to StoreManager.OnUpdateStore, which then re-checks every bound panel. Reset drops
 * all checkers and panels and unsubscribes, so the next bind subscribes again.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UIElements;
using System.Collections.Generic;
using UnityEngine.UI;

public static class LockedElementManager
{
	/// <summary>
	/// Custom unlock rules by key, consulted before the built-in tariff rules.
	/// </summary>
	private static Dictionary<string, FeatureCheckeerFunction> featureCheckers = new Dictionary<string, FeatureCheckeerFunction> ();
	public static void AddFeatureChecker(string key, FeatureCheckeerFunction function, bool overwrite = true)
	{
		if (string.IsNullOrEmpty (key) || function == null)
			return;
		// An existing key is replaced only when overwrite is true; with overwrite false the first
		// registered checker stays.
		if (featureCheckers.ContainsKey (key) & overwrite) {
			featureCheckers[key] = function;
		} else if (!featureCheckers.ContainsKey (key)) {
			featureCheckers.Add (key, function);
		}
	}
	public static void RemoveFeatureChecker(string key)
	{
		if (featureCheckers.ContainsKey (key))
			featureCheckers.Remove (key);
	}

	public static bool IsFeatureUnLocked(string _key)
	{
		// An empty or null key always counts as locked.
		if (string.IsNullOrEmpty(_key))
			return false;
		if(featureCheckers.ContainsKey(_key))
			return featureCheckers[_key]();
		// Limit keys compare a tariff maximum with the current count. If the user, library or flat
		// is null, the lifted nullable comparison yields false, so the feature reads as locked.
		// Example: maxDesignCount 5 with 4 designs gives true, but 5 designs gives false.
		if (_key.StartsWith ("editor.")) {
			if (_key.Equals ("editor.saveDesign"))
				return StoreManager.Tariff.maxDesignCount > UGlobalParameters.CurrentUser?.Library?.DesignsLotsCount;
			if (_key.Equals ("editor.maxFloorCount"))
				return StoreManager.Tariff.MaxFloorsCount > ProjectsManager.CurrentFlat?.floors?.Count;

			if (_key.Equals ("editor.maxCamerasCount"))
				return StoreManager.Tariff.MaxCamerasCount > CamerasManager.CustomCameras (ProjectsManager.CurrentFlat).Count;

            if (_key.Equals ("editor.maxGroupCount"))
                return StoreManager.Tariff.MaxGroupsCount > UGlobalParameters.CurrentUser?.Library?.GroupLotsCount;
            
            if (_key.Equals ("editor.maxModelCount"))
                return StoreManager.Tariff.maxModelCount > UGlobalParameters.CurrentUser?.Library?.ModelsLotsCount;

            if (_key.Equals ("editor.maxTexturesLimit"))
                return StoreManager.Tariff.MaxTexturesLimit > UGlobalParameters.CurrentUser?.Library?.TexturesLotsCount;
			// Any other editor key is a plain tariff option and stays locked until the tariff is
			// inited.
			return StoreManager.Tariff.Inited && StoreManager.Tariff.GetOption (_key);
		}
		// Every widget key shares one answer: whether the store holds widget goods.
		if(_key.StartsWith("widget."))
		{
			return StoreManager.HasWidgetGoods;
		}
		// Keys with an unknown prefix are locked.
		return false;
	}

	public static void Reset()
	{
		featureCheckers = new Dictionary<string, FeatureCheckeerFunction> ();
		lockedElements = null;
		// Unsubscribing here lets the next BindElement subscribe once, without a duplicate
		// handler.
		StoreManager.OnUpdateStore -= CheckElements;
	}

	private static List<UITLockedElement> lockedElements = null;
	/// <summary>
	/// Extension method that overlays a lock panel of the given type on the element and returns
	/// that panel.
	/// </summary>
	public static VisualElement BindElement(this VisualElement _element, LockedElementType lockType, string _key, string _bannerAlias = "")
	{
		// The null list marks the first bind since start or Reset, so the store handler is added
		// only once.
		if (lockedElements == null) {
			StoreManager.OnUpdateStore += CheckElements;
			lockedElements = new List<UITLockedElement>();
		}
		VisualElement panel = GetLockedElementByType(lockType).Instantiate().Q<VisualElement>("RootPanel");
		_element.Add(panel);
		// Moves the overlay after its siblings so it draws above the element's own content.
		panel.BringToFront ();

		UITLockedElement el = new UITLockedElement (panel, _key, _bannerAlias);
		lockedElements.Add (el);
		CheckElement (el);
		return panel;
	}

	public delegate bool FeatureCheckeerFunction();
	public enum LockedElementType
	{
		diamondBottomCenter,
		diamondMiddleRight,
		diamondBottomRight,
		diamondBottomRightSmall,
		lockBottomRight,
		invisible,
		diamondMiddleRight_WOBG,
        diamondTopRight

    }
    
    /// <summary>
    /// Maps an overlay type to its template. Types without their own case, such as
    /// diamondMiddleRight_WOBG, fall back to diamondBottomCenter.
    /// </summary>
    public static VisualTreeAsset GetLockedElementByType(LockedElementType _type)
	{
		switch (_type) {
        case LockedElementType.diamondTopRight:
            return UXMLElements.DefaultElements.diamondTopRight;
            case LockedElementType.diamondBottomCenter:
			return UXMLElements.DefaultElements.diamondBottomCenter;
		case LockedElementType.diamondBottomRight:
			return UXMLElements.DefaultElements.diamondBottomRight;
		case LockedElementType.lockBottomRight:
			return UXMLElements.DefaultElements.lockBottomRight;
        case LockedElementType.diamondMiddleRight:
            return UXMLElements.DefaultElements.diamondMiddleRight;
        case LockedElementType.diamondBottomRightSmall:
            return UXMLElements.DefaultElements.diamondBottomRightSmall;
        case LockedElementType.invisible:
			return UXMLElements.DefaultElements.lockedInvisible;
		default:
			return UXMLElements.DefaultElements.diamondBottomCenter;
		}
	}
	/// <summary>
	/// Passes the key's current unlock result to the panel, which updates its own state.
	/// </summary>
	private static bool CheckElement(UITLockedElement el)
	{
        return el.Check(IsFeatureUnLocked(el.key));
	}
	/// <summary>
	/// The store's hashtable payload is ignored; each bound panel is simply re-evaluated.
	/// </summary>
	private static void CheckElements(System.Collections.Hashtable _ht)
	{
		for(int i = 0; i < lockedElements.Count; i ++)
		{
			CheckElement (lockedElements [i]);
		}
	}
}
