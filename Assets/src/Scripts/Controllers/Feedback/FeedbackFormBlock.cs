/*
 * One labelled text field of the feedback form. It exposes the field's text and a non-empty check.
 * It switches the frame between the colours held by the shared FeedbackFormView, and the warning
 * text is visible only with the alarm colour. On submit it moves input focus to a chained block.
 * Whenever its TextTranslationSetter raises Translated, the view's asterisk symbol is appended to
 * the header, so a newly translated header still carries the required mark.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;

public class FeedbackFormBlock : MonoBehaviour
{
    [SerializeField] FeedbackFormView view;
    [SerializeField] Image frame;
    [SerializeField] TMP_InputField inputField;
    [SerializeField] TMP_Text header;
    [SerializeField] TMP_Text alarmText;
    [SerializeField] TextTranslationSetter translater;
    [SerializeField] FeedbackFormBlock activteAfterSubmit;

    public TMP_InputField InputField { get => inputField; set => inputField = value; }
    
    void Awake()
    {
        translater.Translated += AddStringToTextEnding;
    }

    public string Text
    {
        get => InputField.text;
    }

    public void Clear()
    {
        InputField.SetText("");
    }

    public bool Allowed
    {
        // Any non-empty text counts as allowed, including text made only of spaces.
        get => InputField.text.Length > 0;
    }

    public void SetDefaultyColor()
    {
        frame.color = view.DefaultyColor;
        alarmText.gameObject.SetActive(false);
    }

    public void SetSelectedColor()
    {
        frame.color = view.SelectedColor;
        alarmText.gameObject.SetActive(false);
    }

    public void SetAlarmColor()
    {
        frame.color = view.AlarmColor;
        alarmText.gameObject.SetActive(true);
    }

    public void AddStringToTextEnding()
    {
        var txt = header.text;
        var toAdd = view.AsteriskSymbol;
        // The Contains check stops repeated Translated events from adding a second asterisk. It
        // finds the symbol anywhere in the header, not only at the end.
        if (!txt.Contains(toAdd)) {
            txt = txt + " " + toAdd;
            header.text = txt;
        }
    }

    public void OnSubmit(string text)
    {
        // With no next block assigned, submitting leaves focus where it is.
        if (activteAfterSubmit != null)
        {
            activteAfterSubmit.Activate();
        }
    }

    public void Activate()
    {
        InputField.Select();
    }
}
