/*
 * Wall menu handler: after base setup it adds two option toggles identified by their key names.
 */
using UnityEngine.UIElements;

public class WallContextHendler : BaseContextHendler
{
    public override string Caption => "Wall";

    public override void Init(POPObject pobj, VisualElement rootVisualElement)
    {
        base.Init(pobj, rootVisualElement);

        AddOptionToggle("b_installationWall");
        AddOptionToggle("b_addInstallationWall");

    }


}
