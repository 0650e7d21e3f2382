using System;
using System.Collections;
using UnityEngine;

// MaterialGUI's saving of lots: a group saved as a lot of the user's library, and the lot's surface settings (sets).
public partial class MaterialGUI {

    // Saves the group as a lot in the user's common objects, as the group panel does.
    IEnumerator CreateLotFromThisGroupIE(GroupControl gc)
    {
        // Does nothing without a group, or when the user's library has no common-objects category.
        if (gc == null)
            yield break;
        Category cat = UGlobalParameters.CurrentUser.CurrentElibrary.CommonObjects;
        if (cat != null)
            yield return GroupUIModule.SaveToNewUI(gc, cat, cg);
    }

    // Saves the surface settings (sets) of the shown object's lot to the catalogue.
    IEnumerator SaveLotSettingsIE(Action<string> onSaved, Action<string> onError)
    {
        if (showedPOPObj == null || showedPOPObj.lot == null)
        {
            onError?.Invoke("lot is null.");
            yield break;
        }
        // Busy stays set until SaveLot finishes and is cleared after both the success and the
        // error path.
        UGlobalParameters.Busy = true;
        yield return APITelromexCatalog.SaveLot(showedPOPObj.lot, (resp) =>
        {
            UITHintManager.ShowHintFromTranslation("lot saved");
            onSaved?.Invoke(resp);
        }, (err) =>
        {
            UITHintManager.ShowHint(err);
            onError?.Invoke(err);
        }, "sets");
        UGlobalParameters.Busy = false;
    }
}
