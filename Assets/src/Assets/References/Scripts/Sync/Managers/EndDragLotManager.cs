/*
 * Keeps one end-of-drag handler per catalog type and runs it when a dragged catalog lot is
 * dropped. InvokeOnEndDragLotFunction records the lot in the user's recent items and in analytics,
 * then applies a series of guards that each return -1 before it calls the handler and returns the
 * handler's int. CheckForDropReceiver is a separate path: it raycasts the UI and hands the lot to
 * the first IDropReceiver it finds. Reset drops every handler, so they have to be registered again
 * afterwards.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using System.Linq;

public static class EndDragLotManager
{
    /// <summary>
    /// This is created on the first registration and is null again after Reset.
    /// </summary>
    private static Dictionary<CatalogType, LotManipulation> onEndDragLotFunctions;


    public static void AddOnEndDragLotFunction(CatalogType type, LotManipulation func)
    {
        if (func == null) return;
        if (onEndDragLotFunctions == null) onEndDragLotFunctions = new Dictionary<CatalogType, LotManipulation>();
        // The first handler registered for a type wins, and later ones are ignored without any
        // notice.
        if (onEndDragLotFunctions.ContainsKey(type)) return;
        onEndDragLotFunctions.Add(type, func);
    }

    public static int InvokeOnEndDragLotFunction(Lot lot)
    {
        if (lot == null) return -1;
        if (onEndDragLotFunctions == null) return -1;
        // Recent items and analytics are recorded before the remaining checks, so they are logged
        // even when the drop is then rejected.
        UGlobalParameters.CurrentUser.Library.AddToRecently(lot);
        AnalyticsManager.CustomEvent("project_event", "uicatalog_draglot", UGlobalParameters.ProjectId, lot.id);
        AnalitycsSender.AddAction("uicatalog.draglot", lot.id, true);

        if (!onEndDragLotFunctions.ContainsKey(lot.type))
        {
            Debug.LogWarning("OnEndDragLotFunction for type " + lot.type + " not found!");
            return -1;
        }

        if (ProjectsManager.CurrentProject != null && ProjectsManager.CurrentProject.ViewOnly) {
            UITHintManager.ShowHintFromTranslation("not allowed in view mode");
            return -1;
        }

        if (lot.viewOnly)
        {
            return -1;
        }

        // A droppable lot is left to a selected drop receiver, so the type handler is skipped.
        if(MultiselectManager.SelectedHasDropReceiver && lot.CanBeDroped)
        {
            return -1;
        }

        return onEndDragLotFunctions[lot.type].Invoke(lot);
    }      

    public static bool CheckForDropReceiver(Lot _lot)
    {                
        if (!_lot.CanBeDroped)
            return false;

        var hittedElements = FUtilities.SimpleGraphicsRaycast();
        Debug.Log(string.Format("hittedUIelements.Count: {0}",hittedElements.Count));

        if (hittedElements.Count > 0)
        {
            // Raycast order decides the outcome: the first hit element with an IDropReceiver on
            // itself or a parent receives the lot, and the loop stops there.
            for (int i = 0; i < hittedElements.Count; i++)
            {
                var dropReceiver = hittedElements[i].gameObject.GetComponentInParent<IDropReceiver>();
                if (dropReceiver != null)
                {
                    dropReceiver.PickUpDroppedObj(_lot);
                    return true;
                }
            }
        }

        Debug.Log("IDropReceiver not found!");
        return false;
    }

    public static void Reset()
    {
        onEndDragLotFunctions = null;
    }
}
