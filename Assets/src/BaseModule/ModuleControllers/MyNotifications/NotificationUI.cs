/*
 * Shows a notification window fed by NotificationManager. The registered callback collects
 * incoming notifications, skips duplicate ids, and passes each batch to onNotificationUpdate
 * listeners. Entries wait in newNotifications until ShowList(true) runs. That call resizes the
 * window, clones one row per queued entry from the item template, empties the queue and marks
 * everything read. Each row GameObject is mapped to its notification in items. OnItemClick uses
 * that map to choose an action by type, such as opening a URL or gallery, loading a catalog lot or
 * copying a link.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NotificationUI : MonoBehaviour
{
    /// <summary>
    /// Inspector entry that pairs a notification type with the icon texture and tint used for its
    /// row.
    /// </summary>
    [System.Serializable]
    public struct TypeIcon
    {
        public NotificationManager.NotificationType type;
        public Texture2D texture;
        public Color color;
    }

    public Text noNotificationsText;
    public GameObject item;
    public GameObject mainWindow;
    public List<TypeIcon> icons;
    /// <summary>
    /// Every non-None notification received so far, with duplicate ids skipped.
    /// </summary>
    private List<NotificationManager.Notification> notifications = new List<NotificationManager.Notification>();
    /// <summary>
    /// Notifications received but not yet turned into rows; ShowList(true) empties it.
    /// </summary>
    private List<NotificationManager.Notification> newNotifications = new List<NotificationManager.Notification>();
    /// <summary>
    /// Maps each row GameObject to its notification; UpdateNotesList fills it and OnItemClick reads
    /// it.
    /// </summary>
    private Dictionary<GameObject, NotificationManager.Notification> items = new Dictionary<GameObject, NotificationManager.Notification>();

    public System.Action<NotificationManager.Notification[]> onNotificationUpdate;

    public bool IsActive { get { return mainWindow.activeInHierarchy; } }

    private void Awake()
    {
        // Registered in Awake, so notifications are collected even while the window is hidden.
        NotificationManager.AddDelegate(OnNotificationUpdate);
    }

    private void OnNotificationUpdate(NotificationManager.Notification[] _res)
    {
        // Empty batches are dropped before listeners are told, so onNotificationUpdate only ever
        // receives at least one entry.
        if (_res == null || _res.Length == 0) return;

        onNotificationUpdate?.Invoke(_res);

        for (int i = 0; i < _res.Length; i++)
        {
            // None-type entries still reach listeners but never become rows.
            if (_res[i].type == NotificationManager.NotificationType.None) continue;
            if (!ContainsNotis(newNotifications, _res[i])) newNotifications.Add(_res[i]);
            if (!ContainsNotis(notifications, _res[i])) notifications.Add(_res[i]);
        }

        // While the window is closed, new entries wait in newNotifications and get rows on the
        // next ShowList(true); while it is open, rows are added at once.
        if (!mainWindow.activeSelf) return;
        ShowList(true);
    }

    private bool ContainsNotis(List<NotificationManager.Notification> list, NotificationManager.Notification notis)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].id == notis.id) return true;
        }
        return false;
    }

    public void ShowList(bool _show)
    {
        AnalitycsSender.AddAction("uitop.showpushwindow", _show.ToString(), true);
        mainWindow.SetActive(_show);
        if (!_show) return;

        // The shorter height and the placeholder text are used only when no rows exist and none
        // are queued, so the window keeps the taller height once any row has been created.
        if (items.Count == 0 && newNotifications.Count == 0)
        {
            noNotificationsText.gameObject.SetActive(true);
            Vector2 wh = ((RectTransform)(mainWindow.transform)).sizeDelta;
            wh.y = 70;
            ((RectTransform)(mainWindow.transform)).sizeDelta = wh;
        }
        else
        {
            noNotificationsText.gameObject.SetActive(false);
            Vector2 wh = ((RectTransform)(mainWindow.transform)).sizeDelta;
            wh.y = 364;
            ((RectTransform)(mainWindow.transform)).sizeDelta = wh;
        }

        // New rows are added above the existing ones, and the queue is then replaced so the same
        // queued entries are not rendered twice.
        UpdateNotesList(newNotifications);
        newNotifications = new List<NotificationManager.Notification>();
        NotificationManager.MarkAsReaded();
    }

    private void UpdateNotesList(List<NotificationManager.Notification> _notes)
    {
        // Each clone is a new GameObject, so Add never meets a duplicate key, even if two
        // notifications share an id.
        for (int i = 0; i < _notes.Count; i++)
        {
            items.Add(CreateNotification(_notes[i]), _notes[i]);
        }
    }

    private GameObject CreateNotification(NotificationManager.Notification _n)
    {
        // Clones the template under the template's own parent; the template stays in place as the
        // source for later rows.
        GameObject g = UnityEngine.Object.Instantiate(item, item.transform.parent);
        g.SetActive(true);
        // Moving the clone to the first sibling puts the newest rows at the top of the list.
        g.transform.SetAsFirstSibling();
        g.SendMessage("SetTextWithName", new KeyValuePair<string, string>("CaptionText", _n.caption), SendMessageOptions.DontRequireReceiver);
        // created counts seconds since the Unix epoch. ToLocalTime treats the epoch as UTC and
        // shifts it to local time before the seconds are added. For example, created = 90061 gives
        // 01:01 02.01.1970 UTC, printed in local time.
        g.SendMessage("SetTextWithName", new KeyValuePair<string, string>("DateText", new DateTime(1970, 1, 1).ToLocalTime().AddSeconds(_n.created).ToString("HH:mm dd.MM.yyyy")), SendMessageOptions.DontRequireReceiver);
        // These types show a tinted icon from the icons list, the types in the second group show
        // an image loaded from preview, and any other type gets neither.
        switch (_n.type)
        {
            case NotificationManager.NotificationType.Panorama:
            case NotificationManager.NotificationType.WidgetTour:
            case NotificationManager.NotificationType.Estimate:
            case NotificationManager.NotificationType.TariffExpire:
            case NotificationManager.NotificationType.BakeLigtmap:
            case NotificationManager.NotificationType.ImportModelError:
            case NotificationManager.NotificationType.LowFreeSpace:
                Color col = Color.white;
                g.SendMessage("SetTextureWithNameAndEnable", new KeyValuePair<string, Texture>("icon", GetTextureByType(_n.type, out col)), SendMessageOptions.DontRequireReceiver);
                g.SendMessage("SetTextureColorWithNameAndEnable", new KeyValuePair<string, Color>("icon", col), SendMessageOptions.DontRequireReceiver);
                break;
            case NotificationManager.NotificationType.Redner:
            case NotificationManager.NotificationType.WidgetTopView:
            case NotificationManager.NotificationType.Widget3DView:
            case NotificationManager.NotificationType.ImportModelReady:
            case NotificationManager.NotificationType.Info:
            case NotificationManager.NotificationType.Widget360:
            case NotificationManager.NotificationType.TopViewModelReady:
            case NotificationManager.NotificationType.PreviewModelReady:
            case NotificationManager.NotificationType.LotVerified:
            case NotificationManager.NotificationType.LotRejected:
                // The preview arrives asynchronously; the null check on g skips rows destroyed
                // before the texture loads.
                if (!String.IsNullOrEmpty(_n.preview))
                    CommonHelper.RunCoroutine(LoadManager.LoadGUITexture(_n.preview, (Texture _t) =>
                    {
                        if (_t != null && g != null)
                            g.SendMessage("SetTextureWithNameAndEnable", new KeyValuePair<string, Texture>("PreviewImage", _t), SendMessageOptions.DontRequireReceiver);
                    }
                    , true), null);
                break;
        }
        return g;
    }

    private Texture2D GetTextureByType(NotificationManager.NotificationType _type, out Color col)
    {
        // Returns the first icons entry that matches the type, or null with white when none
        // matches.
        col = Color.white;
        if (icons == null) return null;
        for (int i = 0; i < icons.Count; i++)
        {
            if (icons[i].type == _type)
            {
                col = icons[i].color;
                return icons[i].texture;
            }
        }
        return null;
    }

    public void OnItemClick(GameObject _item)
    {
        // Clicks on objects that CreateNotification did not create are ignored.
        if (items == null || !items.ContainsKey(_item)) return;
        NotificationManager.Notification noti = items[_item];
        if (noti == null) return;

        AnalyticsManager.CustomEvent("pushBanner", "click", noti.caption);

        switch (noti.type)
        {
            case NotificationManager.NotificationType.WidgetTour:
            case NotificationManager.NotificationType.Estimate:
            case NotificationManager.NotificationType.TariffExpire:
            case NotificationManager.NotificationType.Info:
            case NotificationManager.NotificationType.Widget360:
            case NotificationManager.NotificationType.LowFreeSpace:
                if (!String.IsNullOrEmpty(noti.url)) URGui.OpenURLStatic(noti.url, true);
                break;
            // Widget views open the gallery with the notification's url and preview, then ask the
            // window to close itself.
            case NotificationManager.NotificationType.WidgetTopView:
            case NotificationManager.NotificationType.Widget3DView:
                if (!String.IsNullOrEmpty(noti.url))
                {
                    if (!string.IsNullOrEmpty(noti.projectId)) AnalyticsManager.CustomPage(string.Format("cabinet/gallery/{0}/", noti.projectId), string.Format("{0} - Галерея (standalone)", "Unknown"));
                    UIAPI.ShowGallery(noti.projectId, null, noti.url, noti.preview);
                    mainWindow.SendMessage("InvokeClose", SendMessageOptions.DontRequireReceiver);
                }
                break;
            case NotificationManager.NotificationType.Redner:
            case NotificationManager.NotificationType.Panorama:
                if (!String.IsNullOrEmpty(noti.url))
                {
                    if (!string.IsNullOrEmpty(noti.projectId)) AnalyticsManager.CustomPage(string.Format("cabinet/gallery/{0}/", noti.projectId), string.Format("{0} - Галерея (standalone)", "Unknown"));
                    // With a shId the gallery opens by that id alone; without one it falls back to
                    // url and preview, as the widget case does.
                    UIAPI.ShowGallery(noti.projectId, noti.shId, string.IsNullOrEmpty(noti.shId) ? noti.url : null, string.IsNullOrEmpty(noti.shId) ? noti.preview : null);
                    mainWindow.SendMessage("InvokeClose", SendMessageOptions.DontRequireReceiver);
                }
                break;
            case NotificationManager.NotificationType.ImportModelReady:
            case NotificationManager.NotificationType.ImportModelError:
            case NotificationManager.NotificationType.TopViewModelReady:
            case NotificationManager.NotificationType.PreviewModelReady:
            case NotificationManager.NotificationType.LotVerified:
            case NotificationManager.NotificationType.LotRejected:
                // Lot notifications fetch the lot by lotId and open its info only when a project
                // is loaded (ProjectId is not "0"); otherwise a hint is shown. An empty result
                // does nothing.
                List<string> ids = new List<string>() { noti.lotId };
                StartCoroutine(CatalogObjectStatic.GetLotsByIds(ids, (SearchLotsResult res) =>
                {
                    if (res.lots != null && res.lots.Count > 0)
                    {
                        if (UGlobalParameters.ProjectId != "0") UITMain.CatalogController.ShowLotInfo(res.lots[0]);
                        else UITHintManager.ShowHintFromTranslation("go to project before");
                    }
                }));
                break;
            case NotificationManager.NotificationType.BakeLigtmap:
                // For lightmap bakes, the url is copied to the clipboard instead of being opened.
                GUIUtility.systemCopyBuffer = noti.url;
                UITHintManager.ShowHintFromTranslation("link copied to buffer");
                break;
            // Listed explicitly so that a click on these types does nothing.
            case NotificationManager.NotificationType.ImportVisioProjects:
            case NotificationManager.NotificationType.PreviewDesignReady:
                break;
        }
    }
}
