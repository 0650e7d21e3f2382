/*
 * Lets the user type one width for the object and owns an on-scene resize handle. Start reads the
 * object's real size once. Draw compares the edited text with the previous frame's text, and on a
 * positive number it rescales the transform with that value on X and Z. Y stays at the height read
 * at start. The handle is built on the first DrawOptionControl call, only switched on and off
 * after that, and destroyed with this component.
 */
using UnityEngine;

public class ResizeRadiusOption : OptionBase
{
    private Vector3 curSize = Vector3.one;

    private string sW;

    private GameObject optionObject;

    private void Start()
    {
        ResetOption();
    }

    public override void Draw(Rect rect, ref Vector2 pos, GameObject target)
    {
        // The text from before this frame is kept so the resize runs only on the frame the text
        // actually changes, not on every GUI repaint.
        string arg = sW;
        float result = 0f;
        GUI.Label(new Rect(rect.x, rect.y, 16f, 20f), LanguageManager.GetTranslateWord("121_width_short"));
        sW = GUI.TextField(new Rect(rect.x + 16f, rect.y, 42f, 20f), sW);
        if (!arg.Equals(sW) && FUtilities.FloatTryParse(ref sW, out result) && result > 0f)
        {
            // X and Z both take the typed value. For example, typing 0.8 with a start size of
            // (0.5, 1.2, 0.5) asks for (0.8, 1.2, 0.8).
            SetupSize(new Vector3(result, curSize.y, result));
        }
        GUI.Label(new Rect(rect.x + 58f, rect.y, 16f, 20f), LanguageManager.GetTranslateWord("64_meters"));
        pos.x += 84f;
    }

    public override void OnDone(GameObject target)
    {
    }

    private void SetupSize(Vector3 size)
    {
        base.transform.localScale = ResizeOption.GetScaleFromSize(size, ResizeOption.GetRealSize(base.transform), base.transform.localScale);
    }

    private void ResetOption()
    {
        curSize = ResizeOption.GetRealSize(base.transform);
        sW = curSize.x.ToString();
    }

    private void DrawOptionControl()
    {
        if (!(optionObject != null))
        {
            UGlobalParameters.InitOptionsParent();
            optionObject = new GameObject("ResizeController");
            ResizeOptionController resizeOptionController = optionObject.AddComponent<ResizeOptionController>();
            resizeOptionController.myParent = base.transform;
            resizeOptionController.posType = ControlPositionType.BottomRight;
            resizeOptionController.transform.parent = UGlobalParameters.optionsParent.transform;
            resizeOptionController.fixedScale = true;
            BoxCollider boxCollider = optionObject.AddComponent<BoxCollider>();
            boxCollider.isTrigger = true;
            // An empty object's default box is one unit with a zero centre, so forcing height 1
            // and raising the centre by half makes the trigger span y 0 to 1.
            boxCollider.size = new Vector3(boxCollider.size.x, 1f, boxCollider.size.z);
            boxCollider.center += Vector3.up * 0.5f;
            optionObject.transform.forward = Vector3.forward;
            optionObject.layer = LayerMask.NameToLayer("Furniture");
        }
        else
        {
            FUtilities.ActivateMonoBehs(optionObject, en: true);
        }
    }

    private void StopDrawOptionControl()
    {
        if (optionObject != null)
        {
            FUtilities.ActivateMonoBehs(optionObject, en: false);
        }
    }

    private void OnDestroy()
    {
        if (optionObject != null)
        {
            Object.Destroy(optionObject);
        }
    }
}
