/*
 * Runs as a coroutine for the length of one lot drag and does nothing while the global UI is
 * disabled. Each frame it first checks for a left-button release, which ends the loop. Until then
 * it polls the verification callback, and the first time that returns true it switches the mouse
 * mode and calls the end-drag function. The instance callback fires only when that function
 * returns 0. Highlighting is switched on for lots with props and switched off once the loop ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public static class UITLotDragger {
   public static IEnumerator DragLot(Lot _lot, System.Action _onInstanceObject, System.Func<bool> verificationMethod)
   {
      if (!GLobalUI.enableGlobalUI) {
         yield break;
      }
      Vector3 mousePos = InputVCR.handler.mousePosition;

      DoomPointsManager.OnStartDragLot(_lot);

      if (!string.IsNullOrEmpty(_lot.props)) HighlightManager.isActivated = true;
      bool invoked = false;
      while (true)
      {
         if (InputVCR.handler.GetMouseButtonUp(0))
         {
            DoomPointsManager.StopDragLot();
            // A release at the exact press position counts as a click, so the drag hint is shown
            // instead.
            if (InputVCR.handler.mousePosition == mousePos) {
               UITHintManager.ShowHintFromTranslation("184_lot_drag_hint");
            }
            if (MultiselectManager.SelectedHasDropReceiver && !EndDragLotManager.CheckForDropReceiver(_lot))
            {
               UITHintManager.ShowHintFromTranslation("action is impossible");
               break;
            }
            else {
               break;
            }
         }

         // The invoked flag limits the end-drag function to one call per drag, even though
         // verification keeps passing on later frames.
         if (!invoked && verificationMethod()) {
            MouseModeManager.SetupMode(MouseMode.SelectAndMove);
            var result = EndDragLotManager.InvokeOnEndDragLotFunction(_lot);
            if (result == 0) {
               _onInstanceObject?.Invoke();
            }
            invoked = true;
         }
         
         yield return null;
      }
      HighlightManager.isActivated = false;
   }
}
