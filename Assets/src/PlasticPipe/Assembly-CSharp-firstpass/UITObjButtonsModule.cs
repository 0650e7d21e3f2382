/*
 * Builds the action-button panel for the object currently shown, from a UXML template. The buttons
 * are save to library, save group, ungroup, clone, info, reset, delete and animate, plus a
 * favourite toggle, and each is wired to a handler. UpdateValues decides which buttons are visible
 * and enabled from the object's type and the selection state. Init must run before Show, because
 * Show calls UpdateValues, which touches the buttons created in GetElements. The handlers read
 * myObj, myLot and clickedGO, which the base Show sets. Longer work, such as saving lots or
 * ungrouping several groups, runs as a coroutine through CommonHelper.RunCoroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class UITObjButtonsModule : UITObjCommonModule
{
		private PIconButton saveButton;

		private PIconButton savegroupButton;

		private PIconButton cloneButton;

		private PIconButton infoButton;

		private PIconButton deleteButton;

		private PIconButton resetButton;

		private PIconButton ungropButton;

		private PIconButton animateButton;

		private PToggleController favToggle;

		private UITObjInfoButtonsWindow uITObjInfoButtonsWindow;

		/// <summary>
		/// The base Init records the parent, then GetElements creates every button and the info
		/// window, so they exist before Show or UpdateValues touch them.
		/// </summary>
		public override void Init(VisualElement _parent)
		{
				base.Init(_parent);
				GetElements();
		}

		private void GetElements()
		{
				// main is replaced by the template's RootPanel here, and the base Show adds main
				// to the parent.
				main = UXMLElements.DefaultElements.objButtonsBlok.Instantiate().Q<VisualElement>("RootPanel");
				saveButton = main.Q<PIconButton>("savebutton");
				saveButton.clicked += AddLotToFavorite;
				new UITTooltipObject(saveButton, "4_save");
				LockedElementManager.BindElement(saveButton, LockedElementManager.LockedElementType.invisible, "editor.savemodel", "locked.savemodel");
				savegroupButton = main.Q<PIconButton>("savegroupbutton");
				savegroupButton.clicked += SaveGroup;
				new UITTooltipObject(savegroupButton, "save group");
				LockedElementManager.BindElement(savegroupButton, LockedElementManager.LockedElementType.invisible, "editor.maxGroupCount", "locked.maxGroupCount");
				ungropButton = main.Q<PIconButton>("ungropbutton");
				ungropButton.clicked += UnGroup;
				new UITTooltipObject(ungropButton, "ungroup");
				cloneButton = main.Q<PIconButton>("clonebutton");
				cloneButton.clicked += CloneThisMan;
				new UITTooltipObject(cloneButton, "43_copy");
				infoButton = main.Q<PIconButton>("infobutton");
				// The handler reads myObj when the button is clicked, so the window shows whatever
				// object was last passed to Show.
				infoButton.clicked += delegate
				{
						uITObjInfoButtonsWindow.Show(myObj);
				};
				new UITTooltipObject(infoButton, "lot info");
				resetButton = main.Q<PIconButton>("resetbutton");
				resetButton.clicked += TodefaultThis;
				new UITTooltipObject(resetButton, "44_todefault");
				deleteButton = main.Q<PIconButton>("deletebutton");
				deleteButton.clicked += DestroyThis;
				new UITTooltipObject(deleteButton, "3dc_Destroy_hint");
				animateButton = main.Q<PIconButton>("animbutton");
				animateButton.clicked += PlayAnimation;
				new UITTooltipObject(animateButton, "3dc_Play_hint");
				favToggle = new PToggleController();
				// The toggle starts false, and OnFavChange handles user changes; UpdateValues
				// later brings the value in line with myLot.InFav.
				favToggle.Init(main.Q<VisualElement>("favbutton"), false, OnFavChange);
				new UITTooltipObject(favToggle.main, "160_to_fav");
				// This keeps the icon's active class matching the toggle's current Value.
				favToggle.onChangeState += delegate
				{
						favToggle.main.Q<VisualElement>("icon").EnableInClassList("favIcon-active-16", favToggle.Value);
				};
				// The info window is built once; its copy-ID, copy-name and show-in-catalog
				// callbacks are routed to handlers in this class.
				uITObjInfoButtonsWindow = new UITObjInfoButtonsWindow();
				uITObjInfoButtonsWindow.Init(UXMLElements.DefaultElements.objInfoWindow);
				uITObjInfoButtonsWindow.copyID = OnCopyID;
				uITObjInfoButtonsWindow.copyName = OnCopyName;
				uITObjInfoButtonsWindow.showInCat = OnShowInCat;
		}

		public override void Show(POPObject pObject)
		{
				base.Show(pObject);
				UpdateValues();
		}

		/// <summary>
		/// The type branch sets a baseline, and the blocks after it override it: multi-selected
		/// groups, save-button rules, enabled states, lot data, selections of more than one object,
		/// then the animate button. For example, a GroupControl with no lot first gets
		/// savegroupButton visible, but if more than one object is selected, that block hides it
		/// again.
		/// </summary>
		public override void UpdateValues()
		{
				base.UpdateValues();
				ungropButton.SetVisible(visible: false);
				savegroupButton.SetVisible(visible: false);
				// For UFWallsPlan, delete shows only outside 3D and reset always shows. For Room,
				// delete never shows and reset shows only in 3D.
				if (myObj is Room || myObj is UFWallsPlan)
				{
						cloneButton.SetVisible(visible: false);
						infoButton.SetVisible(visible: false);
						favToggle.main.SetVisible(visible: false);
						if (myObj is UFWallsPlan)
						{
								deleteButton.SetVisible(!URGui.in3D);
								resetButton.SetVisible(visible: true);
						}
						else
						{
								deleteButton.SetVisible(visible: false);
								resetButton.SetVisible(URGui.in3D);
						}
				}
				else if (myObj is DrawingObject || myObj is LabelControl || myObj is Figure2D || myObj is PolygonalChain)
				{
						cloneButton.SetVisible(visible: true);
						infoButton.SetVisible(visible: false);
						favToggle.main.SetVisible(visible: false);
						resetButton.SetVisible(visible: false);
						deleteButton.SetVisible(visible: true);
				}
				else if (myObj is DrawedTable)
				{
						DrawedTable drawedTable = myObj as DrawedTable;
						cloneButton.SetVisible(visible: false);
						infoButton.SetVisible(visible: false);
						favToggle.main.SetVisible(visible: false);
						resetButton.SetVisible(visible: true);
						// Delete appears only when the whole table, a row or a column is selected,
						// so a selected cell hides it.
						deleteButton.SetVisible(drawedTable.State == DrawedTable.TableState.TableSelected || drawedTable.State == DrawedTable.TableState.RowSelected || drawedTable.State == DrawedTable.TableState.ColumnSelected);
				}
				else
				{
						if (myObj is GroupControl)
						{
								// Info needs the group's current lot. Save group needs myLot,
								// which was captured at Show, to be null.
								infoButton.SetVisible((myObj as GroupControl).lot != null);
								ungropButton.SetVisible(visible: true);
								savegroupButton.SetVisible(myLot == null);
						}
						else
						{
								infoButton.SetVisible(visible: true);
						}
						resetButton.SetVisible(visible: true);
						deleteButton.SetVisible(visible: true);
						cloneButton.SetVisible(visible: true);
						favToggle.main.SetVisible(myObj.CanAddToFavorite);
				}
				// When several groups are multi-selected, the group actions are forced on and the
				// per-object info and favourite items are forced off.
				if (MultiselectManager.hasMultiSelectedGroups)
				{
						resetButton.SetVisible(visible: true);
						deleteButton.SetVisible(visible: true);
						cloneButton.SetVisible(visible: true);
						infoButton.SetVisible(visible: false);
						favToggle.main.SetVisible(visible: false);
						ungropButton.SetVisible(visible: true);
				}
				// This decides saveButton's visibility; the check just below can hide it again for
				// objects that cannot be favourites.
				CheckEnableSaveFavoriteButon();
				// In 3D, delete and clone are disabled for UFHole; see actionsIn3d.
				deleteButton.SetEnabled(actionsIn3d);
				cloneButton.SetEnabled(actionsIn3d);
				if (!myObj.CanAddToFavorite)
				{
						saveButton.SetVisible(visible: false);
				}
				// With a lot present, these controls are enabled and the toggle is synced without
				// going through OnFavChange's add or remove path.
				if (myLot != null)
				{
						favToggle.main.SetEnabled(true);
						resetButton.SetEnabled(true);
						infoButton.SetEnabled(true);
						favToggle.SetValueWithoutNotify(myLot.InFav);
				}
				if (MultiselectManager.GetSelectedPOPobjects().Count > 1)
				{
						infoButton.SetVisible(visible: false);
						favToggle.main.SetVisible(visible: false);
						savegroupButton.SetVisible(visible: false);
						saveButton.SetVisible(visible: false);
				}
				// The animate button shows only in 3D, and only when the instance carries an
				// AnimationPlayer component.
				if (URGui.in3D && myObj.instanceGO != null)
				{
						animateButton.SetVisible(myObj.instanceGO.GetComponent<AnimationPlayer>() != null);
				}
				else
				{
						animateButton.SetVisible(visible: false);
				}
		}

		/// <summary>
		/// Returns false only in 3D for a UFHole; in 2D, or with no object, actions stay allowed.
		/// </summary>
		private bool actionsIn3d
		{
				get
				{
						if (!URGui.in3D || myObj == null)
						{
								return true;
						}
						if (myObj is UFHole)
						{
								return false;
						}
						return true;
				}
		}

		/// <summary>
		/// Hidden for multi-selection, non-FurnitureControl objects, "drawings" super types,
		/// multi-selected groups, and team users whose access mask lacks ACL_CATALOG. It is shown
		/// otherwise.
		/// </summary>
		public void CheckEnableSaveFavoriteButon()
		{
				if (MultiselectManager.GetSelectedPOPobjects().Count > 1 || !(myObj is FurnitureControl) || myObj.SuperTypeAlias.Equals("drawings") || MultiselectManager.hasMultiSelectedGroups)
				{
						saveButton.SetVisible(visible: false);
				}
				else if (UGlobalParameters.CurrentUser.InTeam && !TeamObject.CanAccess(UGlobalParameters.CurrentUser.CurrentTeam.AccessMask, TeamObject.AccesRules.ACL_CATALOG))
				{
						saveButton.SetVisible(visible: false);
				}
				else
				{
						saveButton.SetVisible(visible: true);
				}
		}

		/// <summary>
		/// The argument is ignored: the lot's current InFav decides whether it is removed or added,
		/// and with no lot nothing happens.
		/// </summary>
		private void OnFavChange(bool _value)
		{
				if (myLot != null)
				{
						if (myLot.InFav)
						{
								UGlobalParameters.CurrentUser.Library.RemoveFromFavorites(myLot);
								UITHintManager.ShowHintFromTranslation("remove from fav");
						}
						else
						{
								UGlobalParameters.CurrentUser.Library.AddToFavorites(myLot);
								UITHintManager.ShowHintFromTranslation("added to fav");
						}
				}
		}

		private void UnGroup()
		{
				// Multi-selected groups are all ungrouped together; otherwise only the shown
				// object, cast to GroupControl, is passed on.
				if (MultiselectManager.hasMultiSelectedGroups)
				{
						UngroupAll();
				}
				else
				{
						MultiselectManager.UnGroupSelected(myObj as GroupControl);
				}
		}

		private void UngroupAll()
		{
				// Only the GroupControl items of the selection are collected.
				List<GroupControl> list = new List<GroupControl>();
				foreach (POPObject selected in MultiselectManager.GetSelectedPOPobjects())
				{
						if (selected is GroupControl)
						{
								list.Add(selected as GroupControl);
						}
				}
				CommonHelper.RunCoroutine(UnGroupAllIE(list));
		}

		/// <summary>
		/// For each group, this queues undo commands: remove from multiselect, ungroup, remove the
		/// object. Then each former member is added to the multiselect, by POPObject in 2D and by
		/// instanceGO in 3D, with its own add command. The commands are inserted as one URList, so
		/// one undo covers the whole operation. For example, groups of 3 and 2 members give
		/// (3+3)+(3+2)=11 commands.
		/// </summary>
		private IEnumerator UnGroupAllIE(List<GroupControl> groups)
		{
				if (groups == null)
				{
						yield break;
				}
				List<ICommand> urs = new List<ICommand>();
				for (int i = 0; i < groups.Count; i++)
				{
						List<POPObject> _furObjs = new List<POPObject>();
						GroupControl groupControl = groups[i];
						// The members are copied first because ClearFurnitures empties the group
						// before they are re-selected.
						_furObjs.AddRange(groupControl.Furnitures);
						urs.Add(new URRemoveFromMSObject(groupControl));
						urs.Add(new URUnGroup(groupControl));
						urs.Add(new URRemovePOPObj(groupControl));
						groupControl.ClearFurnitures();
						for (int j = 0; j < _furObjs.Count; j++)
						{
								if (URGui.in2D)
								{
										MultiselectManager.AddToMultiSelect(_furObjs[j]);
								}
								else
								{
										MultiselectManager.AddToMultiSelect3D(_furObjs[j].instanceGO);
								}
								urs.Add(new URAddToMSObject(_furObjs[j]));
						}
						groupControl.myFloor.RemoveGroup(groupControl);
				}
				// Waits one frame, then registers the collected commands.
				yield return null;
				UndoRedo.InsertIntoUndoRedo(new URList(urs, false));
		}

		private void AddLotToFavorite()
		{
				CommonHelper.RunCoroutine(AddToFavoriteIE());
		}

		/// <summary>
		/// Runs only when the current library has a CommonObjects category. It creates a lot there
		/// from myObj.lot and myObj.Serialize(), as fbx with a jpg preview, and the progress bar is
		/// hidden after the call finishes, whichever callback ran.
		/// </summary>
		private IEnumerator AddToFavoriteIE()
		{
				Category category = UGlobalParameters.CurrentUser.CurrentElibrary.CommonObjects;
				if (category != null)
				{
						ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord("83_saving"), 0, 1);
						yield return UGlobalParameters.CurrentUser.CurrentElibrary.CreateLot(delegate
						{
								UITHintManager.ShowHintFromTranslation("successfull saving model");
						}, delegate
						{
								UITHintManager.ShowHintFromTranslation("error saving model");
						}, null, category, null, createTaskPreview: true, null, null, null, null, null, "fbx", null, "jpg", null, null, null, myObj.lot, myObj.Serialize());
						ProgressBarManager.Hide();
				}
		}

		private void DestroyThis()
		{
				// Deletion is delegated to the hotkey path for the object's floor, which acts on
				// the selection.
				HotKeysManager.DestroySelected(myObj.myFloor, false);
		}

		private void PlayAnimation()
		{
				if (clickedGO != null)
				{
						// DontRequireReceiver avoids an error when no component handles
						// PlayAnimationDO.
						clickedGO.SendMessage("PlayAnimationDO", SendMessageOptions.DontRequireReceiver);
				}
		}

		private void TodefaultThis()
		{
				// Reset is applied to every selected object, each awaited inside its own async
				// delegate, with the current 3D flag.
				MultiselectManager.ApplyToSelectedPOPObjects(async delegate(POPObject pobj)
				{
						await pobj.ResetToDefault(URGui.in3D);
				});
		}

		private void OnCopyID()
		{
				GUIUtility.systemCopyBuffer = myLot.id;
				UITHintManager.ShowHintFromTranslation("copied to clipboard");
		}

		private void OnCopyName()
		{
				GUIUtility.systemCopyBuffer = myObj.Caption;
				UITHintManager.ShowHintFromTranslation("copied to clipboard");
		}

		private void OnShowInCat()
		{
				if (myLot != null)
				{
						UITMain.CatalogController.FindAndShowLot(myLot);
				}
		}

		private void CloneThisMan()
		{
				// Copies the selection, then pastes one frame later onto the current floor of the
				// object's flat; either branch needs a clicked GameObject.
				if (MultiselectManager.SelectedContains(clickedGO))
				{
						ClipboardManager.Copy();
						CommonHelper.WaitForFrame(delegate
						{
								ClipboardManager.Paste(myObj.myFlat.currentFloor);
						});
				}
				else if (clickedGO != null)
				{
						ClipboardManager.Copy();
						CommonHelper.WaitForFrame(delegate
						{
								ClipboardManager.Paste(myObj.myFlat.currentFloor);
						});
				}
		}

		private void SaveGroup()
		{
				if (!(myObj is GroupControl))
				{
						return;
				}
				(myObj as GroupControl).UpdateSize();
				CommonHelper.RunCoroutine(CreateLotFromThisGroupIE(myObj as GroupControl));
		}

		private IEnumerator CreateLotFromThisGroupIE(GroupControl grControl)
		{
				Category cat = UGlobalParameters.CurrentUser.CurrentElibrary.CommonObjects;
				if (cat != null)
				{
						yield return SaveToNewUI(grControl, cat);
				}
		}

		private IEnumerator SaveToNewUI(GroupControl gc, Category cat)
		{
				// Saves into the category's editable library when there is one, and otherwise into
				// the user's current library.
				BaseLibrary lib = ((cat != null && cat.Lib != null && cat.Lib.EditableLibrary != null) ? cat.Lib.EditableLibrary : UGlobalParameters.CurrentUser.CurrentElibrary);
				bool asNew = true;
				// A group that already has a lot of the user's own triggers a dialog. One callback
				// sets asNew true and the other sets it false, and the coroutine waits until
				// either one clears waitForAnswer.
				if (gc.lot != null && gc.lot.isMyLot)
				{
						bool waitForAnswer = true;
						ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("save group", "save group description", "overwrite", "save new group", delegate
						{
								asNew = true;
								waitForAnswer = false;
						}, delegate
						{
								asNew = false;
								waitForAnswer = false;
						});
						while (waitForAnswer)
						{
								yield return new WaitWhile(() => waitForAnswer);
						}
				}
				// Busy stays set for the whole save and is cleared at the end.
				UGlobalParameters.Busy = true;
				int countProgressSteps = 2;
				ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord("create preview"), 0, countProgressSteps);
				Texture2D prev = null;
				// The preview arrives through the callback; if none arrives, pbytes stays null.
				yield return PreviewManager.CreatePreviewFor(gc, delegate(Texture2D p)
				{
						prev = p;
				});
				byte[] pbytes = ((prev != null) ? prev.EncodeToPNG() : null);
				// The progress goes from step 0 straight to step 2 of 2.
				ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord("pay product"), 2, countProgressSteps);
				if (asNew)
				{
						yield return lib.CreateLot(delegate(Lot l)
						{
								// Storing the new lot on the group means a later save of this
								// group offers the overwrite choice.
								gc.lot = l;
								UITHintManager.ShowHintFromTranslation("groups.save.success");
						}, delegate(string err)
						{
								// A limit error shows a balloon, with the out_of_cash text for
								// partners and out_of_count otherwise, plus a hint.
								if (err.Contains("Out of limit"))
								{
										URGui.ShowBaloonCreateRenderLate("", LanguageManager.GetTranslateWord(UGlobalParameters.isPartner ? "out_of_cash" : "out_of_count"));
										UITHintManager.ShowHintFromTranslation("groups.save.outoflimit");
								}
								else
								{
										UITHintManager.ShowHintFromTranslation("groups.save.error");
								}
						}, null, cat, gc, createTaskPreview: false, null, null, null, null, null, "fbx", pbytes, "png");
				}
				else
				{
						// Overwrites the group's existing lot in place.
						yield return lib.SaveLot(gc.lot, delegate
						{
								UITHintManager.ShowHintFromTranslation("groups.save.success");
						}, delegate
						{
								UITHintManager.ShowHintFromTranslation("groups.save.error");
						}, cat, gc as POPObject);
				}
				UGlobalParameters.Busy = false;
				ProgressBarManager.Hide();
		}
}
