using System;
using System.Collections;
using UnityEngine;

// MaterialGUI's saving of lots: a group saved as a lot of the user's library, and the lot's surface settings (sets).
public partial class MaterialGUI {

    // Saves the group as a lot in the user's common objects: a new lot, or (when the user agrees) over the group's own lot.
    IEnumerator CreateLotFromThisGroupIE(GroupControl gc)
    {
        if (gc == null)
            yield break;
        Category cat = UGlobalParameters.CurrentUser.CurrentElibrary.CommonObjects;
        if (cat == null)
            yield break;
        BaseLibrary lib = cat.Lib != null && cat.Lib.EditableLibrary != null ? cat.Lib.EditableLibrary : UGlobalParameters.CurrentUser.CurrentElibrary;

        bool asNew = true;
        if (gc.lot != null && gc.lot.isMyLot)
        {
            bool waitForAnswer = true;
            ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("save group", "save group description", "overwrite", "save new group", () =>
            {
                asNew = true;
                waitForAnswer = false;
            },
            () =>
            {
                asNew = false;
                waitForAnswer = false;
            });
            yield return new WaitWhile(() => waitForAnswer);
        }

        cg.interactable = false;
        UGlobalParameters.Busy = true;
        const int countProgressSteps = 2;
        ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord("create preview"), 0, countProgressSteps);
        Texture2D prev = null;
        yield return PreviewManager.CreatePreviewFor(gc, (Texture2D p) => prev = p, null);
        byte[] screenshot = prev != null ? prev.EncodeToPNG() : null;
        ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord("pay product"), 2, countProgressSteps);

        if (asNew)
        {
            yield return lib.CreateLot((Lot l) =>
            {
                gc.lot = l;
                UITHintManager.ShowHintFromTranslation("groups.save.success");
            },
            (string err) =>
            {
                if (err != null && err.Contains("Out of limit"))
                {
                    URGui.ShowBaloonCreateRenderLate("", LanguageManager.GetTranslateWord(UGlobalParameters.isPartner ? "out_of_cash" : "out_of_count"), null);
                    UITHintManager.ShowHintFromTranslation("groups.save.outoflimit");
                }
                else
                {
                    UITHintManager.ShowHintFromTranslation("groups.save.error");
                }
            }, null, cat, gc, false, null, null, null, null, null, "fbx", screenshot, "png", null, null, null, null, null, null, null, false);
        }
        else
        {
            yield return lib.SaveLot(gc.lot, (Lot l) =>
            {
                UITHintManager.ShowHintFromTranslation("groups.save.success");
            },
            (string err) =>
            {
                UITHintManager.ShowHintFromTranslation("groups.save.error");
            }, cat, gc, false, false);
        }

        cg.interactable = true;
        UGlobalParameters.Busy = false;
        ProgressBarManager.Hide();
    }

    // Saves the surface settings (sets) of the shown object's lot to the catalogue.
    IEnumerator SaveLotSettingsIE(Action<string> onSaved, Action<string> onError)
    {
        if (showedPOPObj == null || showedPOPObj.lot == null)
        {
            onError?.Invoke("lot is null.");
            yield break;
        }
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
