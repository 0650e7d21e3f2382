/*
 * Lets an administrator mark a FurnitureControl as an info point by storing an alias in its
 * "s_infopoint_alias" option. A toggle decides whether that option exists and shows or hides the
 * alias text field. Editing the field writes the option, and turning the toggle off deletes it.
 * Show filters by administrator mode and object type before UpdateValues reads the option back
 * into the controls.
 */
using UnityEngine.UIElements;

public class UITInfoPointModule : UITObjCommonModule
{
    PSimpleToggle mainToggle;
    VisualElement mainBlok;

    UITTextfieldModule nameInputBlok;

    public override void Init(VisualElement _parent)
    {
        if (inited)
            return;

        main = UXMLElements.DefaultElements.infoPointModule.Instantiate().Q<VisualElement>("RootPanel");
        GetElements();
        base.Init(_parent);
    }

    void GetElements()
    {
        mainBlok = main.Q<VisualElement>("MainBlok");

        mainToggle = new PSimpleToggle();
        mainToggle.Init(main.Q<VisualElement>("InfoPointToggle"), false, OnChangeToggle, "infopoint");
        mainToggle.onChangeState += () =>
        {
            mainBlok.SetVisible(mainToggle.Value);
        };

        mainToggle.main.Q<PIconButton>("About-button").clicked += () => { ReleaseNoteManager.ShowInfoPointBanner("editor.infopoint"); };
        nameInputBlok = new UITTextfieldModule();
        nameInputBlok.Init(mainBlok);
        nameInputBlok.main.RemoveFromClassList("commonBorderColorLight");
        nameInputBlok.main.style.paddingRight = nameInputBlok.main.style.paddingLeft = nameInputBlok.main.style.paddingTop = nameInputBlok.main.style.paddingBottom = 0;

        UITTranslationsManager.BindLabel(nameInputBlok.caption, "banner alias");

        nameInputBlok.Show();

        nameInputBlok.onEndEdit += OnSetAlias;

    }

    public override void Show(POPObject pObject)
    {
        // Any object that is not a FurnitureControl, and any object while administrator mode is
        // off, hides the module instead.
        if(!HiddenControlPanel.AdministaratorModeEnabled || !(pObject is FurnitureControl))
        {
            Hide();
            return;
        }

        base.Show(pObject);
        UpdateValues();
    }

    public override void UpdateValues()
    {
        base.UpdateValues();

        // The toggle follows whether the option key exists, so an empty alias still counts as on.
        // The field is only refilled when the toggle is on, so while it is off the field keeps its
        // previous text.
        mainToggle.SetValue(surfObject.HasOption("s_infopoint_alias"), false);

        if (mainToggle.Value)
            nameInputBlok.SetValue(surfObject.GetOption("s_infopoint_alias", ""));

    }

    void OnChangeToggle(bool _value)
    {

        if (!_value)
            surfObject.DeleteOption("s_infopoint_alias");
        else
            nameInputBlok.SetValue(surfObject.GetOption("s_infopoint_alias", ""));
    }

    void OnSetAlias(string _alias)
    {
        surfObject.SetOption("s_infopoint_alias", _alias);
    }
}
