/*
 * Shows a lock graphic and blocks interaction on a uGUI element while the feature named by alias
 * is locked, and refreshes on enable and on every store update.
 */
using UnityEngine;
using UnityEngine.UI;

public class LockedElementController : MonoBehaviour
{
	public GameObject myGraphic;
	public string alias = "";
	public string bannerAlias = "";
	public Selectable graphicToLock;
	public CanvasGroup cgToLock;
	public GameObject[] objectsToDisable;
	private void OnEnable()
	{
		StoreManager.OnUpdateStore += OnUpdateStore;
		OnUpdateStore (null);
	}

	private void OnUpdateStore(System.Collections.Hashtable _d = null)
	{
		// Guards against a store event arriving after Unity destroyed the component.
		if (this == null || myGraphic == null)
			return;
		bool isUnlocked = LockedElementManager.IsFeatureUnLocked(alias);
		// The lock graphic is visible exactly when the feature is locked.
		myGraphic.SetActive(!isUnlocked);
		if(graphicToLock != null)
			graphicToLock.interactable = isUnlocked;
		if (cgToLock != null)
			cgToLock.interactable = isUnlocked;
		if(objectsToDisable != null)
		{
			for (int i = 0; i < objectsToDisable.Length; i++) 
			{
				// Each listed object receives the unlock state, so it follows whether the feature
				// is open.
				objectsToDisable[i].SetActiveIfNot(isUnlocked);
			}
		}
	}

	private void UpdateLockedState()
	{
		OnUpdateStore (null);	
	}

	/// <summary>
	/// Logs the click on the locked feature, then opens the quick store for the tariff's locked
	/// goods with bannerAlias.
	/// </summary>
	public void OnPointerClick()
	{
		AnalyticsManager.CustomEvent("project_event", "locked_feature", UGlobalParameters.ProjectId, bannerAlias, "feature_click");
		UIAPI.OpenQuickStore(StoreManager.Tariff.LockedGoodsId, bannerAlias);
	}



	private void OnDisable()
	{
		StoreManager.OnUpdateStore -= OnUpdateStore;
	}

	/// <summary>
	/// Unsubscribes again on destroy; removing a handler that is already gone has no effect.
	/// </summary>
	private void OnDestroy()
	{
		OnDisable ();
	}
}
