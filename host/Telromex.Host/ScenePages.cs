// The start scene (see Scene.cs), the uGUI buttons that open the product's pages: the help menu's links (URGui's
// instructions, hotkey list, terms and support, beside the TutorialButton of Scene.cs) and the help assistant
// (HelpCenterController's button, HelperManager's), each wired to the method the scene names, as Balloon's buttons are.
using System.Collections.Generic;
using UnityEngine;

static partial class Program
{
    static void LoadScenePages(List<GameObject> roots)
    {
        var urGui = roots.Find(r => r.name == "URGui").GetComponent<URGui>();
        UIButton(urGui.gameObject, "InstructionsButton", "Text", urGui.OpenInstructions);
        UIButton(urGui.gameObject, "HotKeysButton", "Text", urGui.ShowHotKeys);
        UIButton(urGui.gameObject, "TermsButton", "Text", urGui.OpenTermsOfService);
        UIButton(urGui.gameObject, "SupportButton", "Text", urGui.OpenSupportURL);

        var helpCenter = new GameObject("HelpCenter");   // its OnEnable shows the button unless the client config names disableHelpAssistant
        helpCenter.SetActive(false);
        var controller = helpCenter.AddComponent<HelpCenterController>();
        controller.btnAssistant = UIButton(helpCenter, "AssistantButton", "Text", controller.OnAssistantClick);
        roots.Add(helpCenter);

        var helper = new GameObject("HelperManager");
        helper.SetActive(false);
        UIButton(helper, "HelperButton", "Text", helper.AddComponent<HelperManager>().ShowHellper);
        roots.Add(helper);
    }
}
