// The start scene (see Scene.cs), the notifications' objects: the notifications list the top panel opens (NotificationUI), the
// feedback form that URGui.OpenFeedbackUI shows (FeedbackFormView) and the daily banners (DailyAdvice), as plain uGUI
// objects with the fields their code reads.
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

static partial class Program
{
    /// <summary>
    /// Needs a root named "URGui" with a URGui component already in the list. If it is missing,
    /// Find returns null and the GetComponent call below throws. The notifications root goes into
    /// the list before the feedback canvas.
    /// </summary>
    static void LoadSceneNotifications(List<GameObject> roots)
    {
        // NotificationUI: its window (closed) with the "no notifications" text and the list's item template, whose
        // GUIElementSetter takes the caption, the date and the preview; UITTopPanel wires NotificationButton to ShowList.
        var root = new GameObject("NotificationUI");
        // Made inactive before any component is added, so NotificationUI's Awake waits until the
        // fields below are set.
        root.SetActive(false);
        var notifications = root.AddComponent<NotificationUI>();
        var window = notifications.mainWindow = UIObject(notifications.gameObject, "NotificationsWindow");
        ((RectTransform)window.transform).sizeDelta = new Vector2(300, 364);
        window.SetActive(false);
        notifications.noNotificationsText = UIText(window, "NoNotifications").GetComponent<Text>();
        var item = notifications.item = UIObject(UIObject(window, "List"), "Item");
        item.SetActive(false);
        item.AddComponent<GUIElementSetter>().shouldCollectElements = true;
        UIText(item, "CaptionText");
        UIText(item, "DateText");
        UIObject(item, "PreviewImage").AddComponent<Image>().gameObject.SetActive(false);
        UIObject(item, "icon").AddComponent<Image>().gameObject.SetActive(false);
        roots.Add(root);

        // The feedback form (closed) on a canvas of its own: the subject and message blocks (Return in the subject goes on
        // to the message) and the send button, which FeedbackFormView enables once both are filled; URGui's FeedbackButton opens it.
        var canvas = new GameObject("FeedbackCanvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
        // Draws above canvases with a lower sorting order, such as the default 0.
        canvas.GetComponent<Canvas>().sortingOrder = 10;
        canvas.SetActive(false);
        var form = UIObject(canvas, "FeedbackForm");
        form.SetActive(false);
        var view = form.AddComponent<FeedbackFormView>();
        view.AsteriskSymbol = "*";
        // The message block is made first because the subject block takes it as the block Return
        // moves on to. The message itself gets null, so it has no block after it.
        var message = FeedbackBlock(view, "Message", new Vector2(0, 0), null);
        var subject = FeedbackBlock(view, "Subject", new Vector2(0, 100), message);
        // The button sits at y -100, below the subject field (y 100) and the message field (y 0).
        var send = UIObject(form, "SendButton");
        ((RectTransform)send.transform).anchoredPosition = new Vector2(0, -100);
        send.AddComponent<Image>();
        send.AddComponent<PopButton>().onClick.AddListener(view.Send);
        UIText(send, "Text");
        Serialized(view, "blockTheme", subject);
        Serialized(view, "blockDescription", message);
        Serialized(view, "sendBtnAnimator", send.AddComponent<Animator>());
        var urGui = roots.Find(r => r.name == "URGui").GetComponent<URGui>();
        urGui.feedbackForm = form;
        UIButton(urGui.gameObject, "FeedbackButton", "Text", urGui.OpenFeedbackUI);
        roots.Add(canvas);

        // DailyAdvice: the promo banner (hidden until a banner's image is loaded) with its image, its button (the label
        // takes the button's caption) and its close button, which the scene wires to hide the banner.
        var advice = new GameObject("DailyAdvice");
        advice.SetActive(false);
        var daily = advice.AddComponent<DailyAdvice>();
        var banner = daily.banner = UIObject(advice, "Banner");
        banner.SetActive(false);
        daily.bannerImg = UIObject(banner, "BannerImage").AddComponent<Image>();
        daily.bannerButton = UIObject(banner, "BannerButton").AddComponent<Button>();
        daily.bannerText = UIObject(daily.bannerButton.gameObject, "BannerText").AddComponent<TextMeshProUGUI>();
        daily.closeButton = UIObject(banner, "BannerCloseButton").AddComponent<Button>();
        // Persistent, so a RemoveAllListeners on this event still keeps the banner's hide.
        PersistentListener(daily.closeButton.onClick, () => banner.SetActive(false));
        daily.bannerButtonColors = ColorBlock.defaultColorBlock;
        roots.Add(advice);
    }

    // A block of the feedback form: its field (framed), header (translated, then marked required) and alarm text, and its field at
    // a screen position (a 400×40 box around the canvas centre plus offset).
    static FeedbackFormBlock FeedbackBlock(FeedbackFormView view, string name, Vector2 offset, FeedbackFormBlock next)
    {
        var go = UIObject(view.gameObject, name + "Block");
        var block = go.AddComponent<FeedbackFormBlock>();
        var field = UIObject(go, name);
        var rect = (RectTransform)field.transform;
        rect.anchoredPosition = offset;
        rect.sizeDelta = new Vector2(400, 40);
        field.AddComponent<Image>();
        block.InputField = field.AddComponent<TMP_InputField>();
        block.InputField.textComponent = UIObject(field, "Text").AddComponent<TextMeshProUGUI>();
        block.InputField.onSubmit.AddListener(block.OnSubmit);
        var header = UIObject(go, "Header").AddComponent<TextMeshProUGUI>();
        var alarm = UIObject(go, "Alarm").AddComponent<TextMeshProUGUI>();
        alarm.gameObject.SetActive(false);
        header.raycastTarget = alarm.raycastTarget = false;   // labels: clicks go to the fields
        Serialized(block, "view", view);
        Serialized(block, "frame", field.GetComponent<Image>());
        Serialized(block, "header", header);
        Serialized(block, "alarmText", alarm);
        Serialized(block, "translater", header.gameObject.AddComponent<TextTranslationSetter>());
        // Null for the last block, the message.
        Serialized(block, "activteAfterSubmit", next);
        return block;
    }

    // A listener wired in the scene (persistent): the code's RemoveAllListeners leaves it, as in Unity.
    static void PersistentListener(UnityEventBase e, UnityAction call)
    {
        // The call and its state are added together, so each persistent call keeps its state at
        // the same index. If either field is not found, GetField returns null and this throws.
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
        ((List<Delegate>)typeof(UnityEventBase).GetField("persistent", flags).GetValue(e)).Add(call);
        ((List<UnityEventCallState>)typeof(UnityEventBase).GetField("states", flags).GetValue(e)).Add(UnityEventCallState.RuntimeOnly);
    }

    // A [SerializeField] private field, set as the scene would.
    static void Serialized(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
