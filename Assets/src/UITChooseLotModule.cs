/*
 * Panel module that shows one material's texture lot and lets the user pick or clear it. Show
 * stores the material and refreshes the preview. Picking opens the catalog's material picker, and
 * the close callback it returns is kept so that hiding the module also closes the picker. The
 * module does not edit the material itself: it raises onChooseLot or onDeleteLot, then re-reads
 * the material to refresh the preview and tooltip.
 */
using System;


using UnityEngine;
using UnityEngine.UIElements;

public class UITChooseLotModule : UITObjCommonModule
{
    public Action onDeleteLot;
    public Action closeMaterialsCallback;
    public Action<Lot> onChooseLot;

    UITTooltipObject uITTooltipObject;

    private VisualElement lotButton;
    private VisualElement deleteButtonBlok;
    private VisualElement preview;

    private BaseObjMaterial myMat;

    public override void Init(VisualElement _parent)
    {
        // main must exist before GetElements queries it and before base.Init attaches it to the
        // parent.
        main = UXMLElements.DefaultElements.chooseLotModule.Instantiate().Q<VisualElement>("RootPanel");
        GetElements();
        base.Init(_parent);
    }

    private void GetElements()
    {
        UITTranslationsManager.BindLabel(main.Q<Label>("Caption"), "127_texture");

        deleteButtonBlok = main.Q<VisualElement>("DeleteButtonBlok");
        deleteButtonBlok.Q<PIconButton>().clicked += DeleteTexture;

        lotButton = main.Q<VisualElement>("LotButton");
        lotButton.AddManipulator(new Clickable(OnChooseTexture));

        preview = lotButton.Q<VisualElement>("Preview");
    }

    /// <summary>
    /// The callback is cleared after use, so a second Hide does not invoke it again.
    /// </summary>
    private void CallCloseMaterialCallback()
    {
        closeMaterialsCallback?.Invoke();
        closeMaterialsCallback = null;
    }

    public void Show(BaseObjMaterial mat)
    {
        base.Show();

        myMat = mat;
        UpdateTexture();
    }
    
    public override void Hide()
    {
        base.Hide();
        CallCloseMaterialCallback();
    }

    public override void UpdateValues()
    {
        UpdateTexture();
    }

    /// <summary>
    /// myMat must have been set by Show first; myLot is a field of the base module.
    /// </summary>
    private void UpdateTexture()
    {
        myLot = myMat.Lot;

        // A tooltip with the lot id and caption appears only for a real lot. A null lot, an empty
        // id or the id "default" destroys any existing tooltip.
        if (myLot != null && !string.IsNullOrEmpty(myLot.id) && !myLot.id.Equals("default"))
        {
            if (uITTooltipObject == null)
            {
                uITTooltipObject = new UITTooltipObject(lotButton, string.Format("ID: {0} {1}", myLot.id, myLot.caption));
            }
            else
            {
                uITTooltipObject.Text = string.Format("ID: {0} {1}", myLot.id, myLot.caption);
            }
        }
        else
        {
            if (uITTooltipObject != null)
            {
                uITTooltipObject.Destroy();
                uITTooltipObject = null;
            }
        }

        // The preview uses the material's texture when there is one. Otherwise, if a lot is set,
        // its preview is loaded asynchronously and the texture is checked again when loading ends.
        // With neither, the no-texture image is shown and the delete button is hidden.
        if (myMat.Texture != null)
        {
            deleteButtonBlok.SetVisible(true);
            // A texture that is not a Texture2D becomes null through the as cast.
            preview.SetBGTexture(myMat.Texture as Texture2D);
        }
        else if (myMat.Lot != null)
        {
            // The callback reads myMat when loading finishes, so if Show switched materials
            // meanwhile, the newer material is shown.
            CommonHelper.RunCoroutine(myMat.Lot.LoadPreviewTex(), () =>
            {
                if (myMat.Texture != null)
                {
                    deleteButtonBlok.SetVisible(true);
                    preview.SetBGTexture(myMat.Texture as Texture2D);
                }
                else
                {
                    deleteButtonBlok.SetVisible(false);
                    preview.SetBGTexture(UXMLElements.DefaultElements.noTexture);
                }
            });
        }
        else
        {
            deleteButtonBlok.SetVisible(false);
            preview.SetBGTexture(UXMLElements.DefaultElements.noTexture);
        }
    }

    private void OnChooseTexture()
    {
        // The button stays marked active until the picker's close callback removes the class.
        lotButton.EnableInClassList("imageButton-active", true);

        closeMaterialsCallback = UITMain.CatalogController.ShowMaterials(OnChooseLot, () =>
        {
            lotButton.EnableInClassList("imageButton-active", false);
        });
    }

    /// <summary>
    /// Listeners apply the lot first, so the refresh afterwards reads the result back from the
    /// material.
    /// </summary>
    private void OnChooseLot(Lot lot)
    {
        onChooseLot?.Invoke(lot);
        UpdateTexture();
    }

    private void DeleteTexture()
    {
        onDeleteLot?.Invoke();
        UpdateTexture();
    }
}
