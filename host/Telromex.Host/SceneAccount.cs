// The start scene (see Scene.cs), URGui's own uGUI controls of the account and of its old settings panel: the profile's
// goods panel (storeGoodsParent, closed: the goods' line template whose GUIElementSetter takes the caption and the count,
// the buy-more and up-tariff buttons and its close button), which a team switch opens (ProfileManager → OnUserBalanceClick);
// the low disk space modal (diskUsageModal, closed: its caption, description, used space and fill bar, which
// ShowDiskSpaceModal sets by name, its button to the store's next tariff and its close button);
// the info button beside the info icon of Scene.cs; and the settings the UI Toolkit panel does not hold: the lower floor's
// transparency (the slider and field of Scene.cs), the wall sizes' text size, the full screen button and the graphics, hints and walk toggles, each
// wired to the method the scene names, as Balloon's buttons are.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

static partial class Program
{
    static void LoadSceneAccount(List<GameObject> roots)
    {
        var urGui = roots.Find(r => r.name == "URGui").GetComponent<URGui>();
        var goods = urGui.storeGoodsParent = UIObject(urGui.gameObject, "StoreGoods");
        goods.SetActive(false);
        var line = urGui.storeGoodsLine = UIObject(UIObject(goods, "GoodsList"), "GoodsLine");
        line.SetActive(false);
        line.AddComponent<GUIElementSetter>().shouldCollectElements = true;
        UIText(line, "Caption");
        UIText(line, "Count");
        urGui.buyMoreButtonInProfile = UIButton(goods, "BuyMoreButton", "Text", urGui.OnByMoreClick);
        UIButton(goods, "UpTariffButton", "Text", urGui.OnUpTariffClick);
        UIButton(goods, "StoreGoodsClose", "Text", urGui.OnStoreGoodsClose);

        var disk = urGui.diskUsageModal = UIObject(urGui.gameObject, "DiskUsageModal");
        disk.SetActive(false);
        disk.AddComponent<GUIElementSetter>().shouldCollectElements = true;
        UIText(disk, "Caption");
        UIText(disk, "Description");
        UIText(disk, "Free space");
        UIObject(disk, "Image").AddComponent<Image>();
        UIButton(disk, "IncreaseDiskSpace", "Text", urGui.GoToIncreaseDiskSpace);
        UIButton(disk, "DiskUsageClose", "Text", () => disk.SetActive(false));

        urGui.infoIcon.transform.parent.gameObject.AddComponent<Button>().onClick.AddListener(urGui.OnInfoButtonClick);
        urGui.openSupportButton = urGui.transform.Find("SupportButton").gameObject;   // the help menu's support link (ScenePages.cs)
        urGui.downFloorAlphaSlider.onValueChanged.AddListener(_ => urGui.UpdateDownFloorAlpha());
        urGui.downFloorAlphaInput.onEndEdit.AddListener(urGui.SetDownFloorAlpha);
        UIObject(urGui.gameObject, "SizeTextInput").AddComponent<InputField>().onEndEdit.AddListener(urGui.StartUpdateSizeSizes);
        UIButton(urGui.gameObject, "FullScreenButton", "Text", urGui.ChangeFullScreen);
        SettingsToggle(urGui, "SSAOToggle", urGui.SetupSSAO);
        SettingsToggle(urGui, "MipmapsToggle", urGui.SetupMipmaps);
        SettingsToggle(urGui, "HintsToggle", urGui.SetupShowHints);
        SettingsToggle(urGui, "WalkerCollidyToggle", urGui.SetupWalkerCollidy);
    }

    static void SettingsToggle(URGui urGui, string name, UnityEngine.Events.UnityAction<bool> onChange)
    {
        UIObject(urGui.gameObject, name).AddComponent<Toggle>().onValueChanged.AddListener(onChange);
    }
}
