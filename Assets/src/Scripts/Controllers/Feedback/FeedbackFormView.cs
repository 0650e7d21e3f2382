/*
 * Drives a two-field feedback form with a theme field and a description field. Awake hooks both
 * blocks' onValueChanged events. Each edit updates that field's filled flag and then recomputes
 * the send button, so the button is interactable only while both fields hold text. Send checks
 * both blocks again, marks the app busy and runs a coroutine that posts the report with the
 * current user's email and a tagged theme. On success it shows a hint and clears both fields, on
 * failure it shows an error hint, and the final callback closes the form and clears Busy. The
 * blocks read their colours and asterisk from this view.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class FeedbackFormView : MonoBehaviour
{
    [SerializeField] FeedbackFormBlock blockTheme;
    [SerializeField] FeedbackFormBlock blockDescription;
    [SerializeField] string asteriskSymbol;

    [SerializeField] Animator sendBtnAnimator;
    PopButton sendButton;

    [SerializeField] Color defaultyColor;
    [SerializeField] Color selectedColor;
    [SerializeField] Color alarmColor;

    private bool descriptionFieldFill = false;
    private bool themeFieldFill = false;
    public Color DefaultyColor { get => defaultyColor; set => defaultyColor = value; }
    public Color SelectedColor { get => selectedColor; set => selectedColor = value; }
    public Color AlarmColor { get => alarmColor; set => alarmColor = value; }
    public string AsteriskSymbol { get => asteriskSymbol; set => asteriskSymbol = value; }

    void Awake()
    {
        // The PopButton is looked up on the send animator's GameObject. It starts disabled until
        // both fields report text.
        sendButton = sendBtnAnimator.gameObject.GetComponent<PopButton>();
        sendButton.interactable = false;
        blockDescription.InputField.onValueChanged.AddListener(CheckRequiredDescriptionField);
        blockTheme.InputField.onValueChanged.AddListener(CheckRequiredThemeField);
    }

    void CheckRequiredDescriptionField(string val)
    {
        // The else branch catches every case the first test misses, so the flag always mirrors
        // whether the field is non-empty.
        if (val.Length > 0) {
            descriptionFieldFill = true;
        } else if (val.Length < 1) {
            descriptionFieldFill = false;
        }
        CheckFillingFields();
    }

    void CheckRequiredThemeField(string val)
    {
        if (val.Length > 0) {
            themeFieldFill = true;
        } else if (val.Length < 1) {
            themeFieldFill = false;
        }
        CheckFillingFields();
    }

    void CheckFillingFields()
    {
        if (descriptionFieldFill && themeFieldFill) {
            sendButton.interactable = true;
        } else {
            sendButton.interactable = false;
        }
    }

    public void Send()
    {
        // Send returns early if either field is empty, whatever state the button is in.
        if (!blockTheme.Allowed || !blockDescription.Allowed) 
        {
            return;
        }

        UGlobalParameters.Busy = true;
        CommonHelper.RunCoroutine(
            ErrorManager.SendBugReport(
                UGlobalParameters.CurrentUser.email,
                "Feedback_from_standalone: " + blockTheme.Text, blockDescription.Text, true, () =>
                {
                    UITHintManager.ShowHintFromTranslation("send report success");
                    blockTheme.Clear();
                    blockDescription.Clear();
                },
                () =>
                {
                    UITHintManager.ShowHintFromTranslation("error send report");
                }
            ),
            () => {
                // This is the completion callback of RunCoroutine, separate from the success and
                // failure callbacks. Closing the form and resetting Busy happen here and not
                // inside either branch.
                Close();
                UGlobalParameters.Busy = false;
            }
        );
        // The animation starts as soon as the report coroutine is launched, not when it ends.
        // Layer -1 lets the Animator find the "Sended" state by name, and time 0 restarts it from
        // the beginning.
        sendBtnAnimator.Play("Sended", -1, 0f);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public void PlaySendedButtonAnim()
    {
    }
}
