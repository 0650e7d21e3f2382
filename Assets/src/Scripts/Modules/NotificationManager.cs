/*
 * Polls the server for user or team events, turns each JSON event into a Notification with a
 * localized caption, and hands newly seen ones to subscribers. Start launches NotificationChecker,
 * which waits for the current user and catalog to be ready and then, while enabled stays true,
 * requests up to 30 events after the last-read ID every 20 seconds. Parsed server events are
 * merged with notifications queued through AddNotification, filtered against IDs already reported,
 * and passed to delegates registered through AddDelegate. Building a Notification also raises
 * MaxNotisIdForLastUpdate, which MarkAsReaded saves as the last-read ID sent by later polls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public static class NotificationManager {

    /// <summary>
    /// Enum values are local and differ from the server's type codes; GetNotisType translates them,
    /// so server code 17 becomes LotVerified (18) and server code 0 becomes Info (11).
    /// </summary>
    public enum NotificationType : int
    {
        None = 0,
        // Redner - Рендер сформирован.
        Redner = 1,
        // Panorama - Панорама сформирована.
        Panorama = 2,
        // WidgetTour - 3D тур сформирован.
        WidgetTour = 3,
        // Estimate - Смета сформирована.
        Estimate = 4,
        // TariffExpire - Ваш тариф скоро истечет.
        TariffExpire = 5,
        // WidgetTopView - TopView сформирован.
        WidgetTopView = 6,
        // Widget3DView - 3DView сформирован.
        Widget3DView = 7,
        // BakeLigtmap - Лайтмап готов.
        BakeLigtmap=8,
        // ImportVisioProjects - Проекты из Фланталогов появились в Ваших проектах.
        ImportVisioProjects = 9,
        // ImportModelReady - Модель помещена в каталог.
        ImportModelReady = 10,
        // Info - Просто текст
        Info=11,
        //Widget360 - Готов вью 360
        Widget360 = 12,
        //TopViewModelReady - Готова top модель
        TopViewModelReady = 13,
        //PreviewModelReady - Готово превью
        PreviewModelReady = 14, 
        //ImportModelError - Ошибка импорта модели
        ImportModelError = 15,
        //LowFreeSpace - Скоро кончится место
        LowFreeSpace = 16,
        //PreviewDesignReady - Готово превью дизайна
        PreviewDesignReady = 17,
        LotVerified = 18,
        LotRejected = 19
    }

    public class Notification
    {
        public int id;
        /// <summary>
        /// Defaults to Redner for objects built with the parameterless constructor; the Hashtable
        /// constructor overwrites it.
        /// </summary>
        public NotificationType type = NotificationType.Redner;
        public string url = string.Empty;
        public string preview = string.Empty;
        /// <summary>
        /// Seconds since the 1970 epoch, read from the server or computed by CreateGeneric.
        /// </summary>
        public long created;
        public string lotId = string.Empty;
        public string shId = string.Empty;
        public string info = string.Empty;
        public string caption = string.Empty;
        public string error = string.Empty;
        public string status = string.Empty;
        public string projectId = "0";
        public string lotType = "";

        /// <summary>
        /// Server reason code, used only when formatting the LotRejected caption.
        /// </summary>
        public int lotShareRejectedReasonType;
        public Notification()
        {
        }
        public Notification(Hashtable hash)
        {
            // A null hash leaves every field at its default and returns before
            // MaxNotisIdForLastUpdate is updated.
            if (hash == null)
                return;

            id = CUtility.TryGetInt(hash, "id");
            created = CUtility.TryGetLong(hash, "created");
            // Unmapped server codes give None, which NotificationChecker never reports as new.
            type = GetNotisType(CUtility.TryGetInt(hash, "type"));
            Hashtable data = CUtility.TryGetHash(hash, "data");

            if (data != null)
            {
                
                { // default preview
                    // Preview lookup order is image, then the first entry of images, then preview,
                    // and for TopViewModelReady finally file_texture2d; each later lookup receives
                    // the current value as its default argument.
                    preview = CUtility.TryGetString(data, "image", preview);
                    if (string.IsNullOrEmpty(preview))
                    {
                        ArrayList images = CUtility.TryGetArray(data, "images");
                        if (images != null && images.Count > 0)
                            preview = images[0].ToString();
                        preview = CUtility.TryGetString(data, "preview", preview);
                        switch (type)
                        {
                            case NotificationType.TopViewModelReady:
                                preview = CUtility.TryGetString(data, "file_texture2d", preview);
                                break;
                        }
                    }
                }


                // link is either a per-language table read with the current UGlobalParameters.lang
                // key or a plain string, with an empty default in both cases.
                var urlHash = CUtility.TryGetHash(data, "link");
                if (urlHash != null)
                {
                    url = CUtility.TryGetString(urlHash, UGlobalParameters.lang, "");
                }
                else
                {
                    url = CUtility.TryGetString(data, "link", "");
                }
                    
                projectId = CUtility.TryGetString(data, "project_id");
                shId = CUtility.TryGetString(data, "shId");
                lotType = CUtility.TryGetString(data, "lot_type");
                lotShareRejectedReasonType = CUtility.TryGetInt(data, "share_rejected_reason");


                
                // Caption source order is the description table in the current language with an en
                // fallback, else the caption table the same way, else a plain caption string.
                var descriptionHash = CUtility.TryGetHash(data, "description");
                if (descriptionHash != null)
                {
                    caption = CUtility.TryGetString(descriptionHash, UGlobalParameters.lang, "");
                    if(string.IsNullOrEmpty(caption))
                        caption = CUtility.TryGetString(descriptionHash, "en", "");
                }
                else
                {
                    var captionHash = CUtility.TryGetHash(data, "caption");
                    if (captionHash != null)
                    {
                        caption = CUtility.TryGetString(captionHash, UGlobalParameters.lang, "");
                        if(string.IsNullOrEmpty(caption))
                            caption = CUtility.TryGetString(captionHash, "en", "");
                    }
                    else
                    {
                        caption = CUtility.TryGetString(data, "caption", "");
                    }
                }


                // An Info event missing its caption or url becomes None, so NotificationChecker
                // drops it.
                switch (type)
                {
                    case NotificationType.Info:
                        if (string.IsNullOrEmpty(caption) || string.IsNullOrEmpty(url))
                            type = NotificationType.None;
                        break;

                }



                lotId = CUtility.TryGetString(data, "lot_id");
                info = CUtility.TryGetString(data, "info");
                error = CUtility.TryGetString(data, "error");
                status = CUtility.TryGetString(data, "status");
            }

            // Types with a fixed text replace the server caption with a translated one; None, Info
            // and LowFreeSpace keep the caption read from data.
            caption = GetCaptionByType(type, caption);
            // The translated lot captions act as format strings: LotVerified inserts the
            // translated lot.type word for lotType, and LotRejected inserts the catalog's reason
            // text for lotShareRejectedReasonType, but only when lotId is also set.
            if (!string.IsNullOrEmpty(lotType))
            {
                if (type == NotificationType.LotVerified)
                    caption = string.Format(caption, LanguageManager.GetTranslateWord("lot.type."+ lotType));
                else if (type == NotificationType.LotRejected && !string.IsNullOrEmpty(lotId))
                    caption = string.Format(caption, UGlobalParameters.CurrentUser.CatalogObject.GetShareRejectedReasonById(lotShareRejectedReasonType));
            }
            // Every event parsed from a non-null hash raises the static maximum, including events
            // whose type became None; parsing IDs 40, 52 and 47 leaves it at 52.
            NotificationManager.MaxNotisIdForLastUpdate = Mathf.Max(MaxNotisIdForLastUpdate, id);
        }

        /// <summary>
        /// Returns def for None, Info and LowFreeSpace, the only types without a case here.
        /// </summary>
        static string GetCaptionByType(NotificationType _type, string def)
        {
            switch (_type)
            {
                case NotificationType.BakeLigtmap:
                    return LanguageManager.GetTranslateWord("lightmap ready");
                case NotificationType.Estimate:
                    return LanguageManager.GetTranslateWord("estimate ready");
                case NotificationType.ImportModelReady:
                    return LanguageManager.GetTranslateWord("import model ready");
                case NotificationType.ImportVisioProjects:
                    return LanguageManager.GetTranslateWord("import projects ready");
                case NotificationType.Panorama:
                    return LanguageManager.GetTranslateWord("panorama ready");
                case NotificationType.Redner:
                    return LanguageManager.GetTranslateWord("render ready");
                case NotificationType.TariffExpire:
                    return LanguageManager.GetTranslateWord("teriff expire");
                case NotificationType.Widget360:
                    return LanguageManager.GetTranslateWord("360 ready");
                case NotificationType.Widget3DView:
                    return LanguageManager.GetTranslateWord("3d ready");
                case NotificationType.WidgetTopView:
                    return LanguageManager.GetTranslateWord("top ready");
                case NotificationType.WidgetTour:
                    return LanguageManager.GetTranslateWord("tour cam ready");
                case NotificationType.TopViewModelReady:
                    return LanguageManager.GetTranslateWord("top model ready");
                case NotificationType.PreviewModelReady:
                    return LanguageManager.GetTranslateWord("preview model ready");
                case NotificationType.ImportModelError:
                    return LanguageManager.GetTranslateWord("import model error");
                case NotificationType.PreviewDesignReady:
                    return LanguageManager.GetTranslateWord("preview design ready");
                case NotificationType.LotRejected:
                    return LanguageManager.GetTranslateWord("lot publish rejected");
                case NotificationType.LotVerified:
                    return LanguageManager.GetTranslateWord("lot publish verified");
            }

            return def;
        }


        /// <summary>
        /// Builds a notification without server data: id stays 0, caption comes from
        /// GetCaptionByType with an empty default, and created is the current time in epoch
        /// seconds, measured against the 1970 epoch converted to local time so both sides of the
        /// subtraction are local.
        /// </summary>
        public static Notification CreateGeneric(NotificationType _type, string _url)
        {
            return new Notification()
            {
                caption = GetCaptionByType(_type, ""),
                type = _type,
                url = _url,
                created = (long)(DateTime.Now - new DateTime(1970, 1, 1).ToLocalTime()).TotalSeconds

            };
        }

        /// <summary>
        /// Unlisted server codes such as 2, 11, 16 or any value above 18 other than 1027 return
        /// None.
        /// </summary>
        NotificationType GetNotisType(int serverType)
        {
            switch (serverType)
            {
                case 0:
                    return NotificationType.Info;
                case 1:
                    return NotificationType.Redner;
                case 3:
                    return NotificationType.WidgetTopView;
                case 4:
                    return NotificationType.Widget3DView;
                case 5:
                    return NotificationType.Widget360;
                case 6:
                    return NotificationType.WidgetTour;
                case 7:
                    return NotificationType.Panorama;
                case 8:
                    return NotificationType.Estimate;
                case 9:
                    return NotificationType.ImportVisioProjects;
                case 10:
                    return NotificationType.BakeLigtmap;
                case 12:
                    return NotificationType.ImportModelReady;
                case 13:
                    return NotificationType.TopViewModelReady;
                case 14:
                    return NotificationType.PreviewModelReady;
                case 15:
                    return NotificationType.ImportModelError;
                case 17:
                    return NotificationType.LotVerified;
                case 18:
                    return NotificationType.LotRejected;
                case 1027:
                    return NotificationType.PreviewDesignReady;

            }
            return NotificationType.None;
        }
    }

    /// <summary>
    /// Raised by MarkAsReaded after the last-read ID has been handled.
    /// </summary>
    public static Action onMarkAsRead;

    /// <summary>
    /// Local notifications wait here until a poll whose response parses and holds at least one
    /// entry; NotificationChecker then appends them after the server events and clears the list.
    /// </summary>
    static List<Notification> addToNextUpdate = new List<Notification>();
    static Action<Notification[]> OnNotificationUpdate;
    /// <summary>
    /// A new subscriber is called at once with lastNotices, the whole last merged batch, which can
    /// include entries already reported or of type None, whereas regular updates pass only new
    /// entries.
    /// </summary>
    public static void AddDelegate(Action<Notification[]> action)
    {
        if (action == null)
            return;
        OnNotificationUpdate += action;
        if (lastNotices != null)
            action(lastNotices);
    }

    public static void RemoveDelegate(Action<Notification[]> action)
    {
        if (action == null)
            return;
        OnNotificationUpdate -= action;
    }

    /// <summary>
    /// Queued notifications are always treated as new, because NotificationChecker skips the
    /// seen-ID check for entries after the server events.
    /// </summary>
    public static void AddNotification(Notification not)
    {
        if (addToNextUpdate == null)
            addToNextUpdate = new List<Notification>();
        addToNextUpdate.Add(not);
    }


    ///Clear all cached data
    public static void Reset()
    {
        // Clearing requestedNotisIds means events already reported will be reported again after
        // the next Start; the addToNextUpdate queue is kept.
        OnNotificationUpdate = null;
        enabled = false;
        lastNotices = null;
        requestedNotisIds = null;
    }
    /// <summary>
    /// Stored as a string in profile settings under the lastReadedNotis key, defaulting to "0"; it
    /// is sent as last_id in every poll.
    /// </summary>
    static string LastReadedNotisId
    {
        get
        {
            return ProfileManager.GetSetting(USetting_key.lastReadedNotis.ToString(), "0");
        }
        set
        {
            ProfileManager.SetSetting(USetting_key.lastReadedNotis.ToString(), value);
        }
    }
    /// <summary>
    /// Highest notification ID seen in any parsed event; set only from the Notification
    /// constructor.
    /// </summary>
    static int MaxNotisIdForLastUpdate { get; set; }
    static Notification[] lastNotices = null;
    static bool enabled = false;
    /// <summary>
    /// IDs already passed to subscribers, created lazily on the first non-empty poll; it only grows
    /// until Reset.
    /// </summary>
    static List<int> requestedNotisIds = null;


    public static void Start()
    {
        // lastNotices is cleared so delegates added before the first poll are not replayed an old
        // batch.
        lastNotices = null;
        enabled = true;
        CommonHelper.RunCoroutine(NotificationChecker(), null);
    }
    public static void Stop()
    {
        // Only the flag is cleared, so a running loop exits after its current 20-second wait.
        enabled = false;
        lastNotices = null;
    }

    public static void MarkAsReaded()
    {
        int lid = 0;
        // The stored ID only moves forward: a stored "40" with maximum 52 becomes "52" while a
        // stored "60" stays; an unparseable stored value is overwritten outright.
        if (int.TryParse(LastReadedNotisId, out lid))
        {
            if (MaxNotisIdForLastUpdate > lid)
                LastReadedNotisId = MaxNotisIdForLastUpdate.ToString();
        }
        else
        {
            LastReadedNotisId = MaxNotisIdForLastUpdate.ToString();
        }
        if (onMarkAsRead != null)
            onMarkAsRead.Invoke();
    }

    static IEnumerator NotificationChecker()
    {
        // Polling waits until the user and catalog are initialized, which the InTeam check and the
        // LotRejected caption formatting both read.
        yield return new WaitUntil(() => { return UGlobalParameters.CurrentUser.Initialized && UGlobalParameters.CurrentUser.CatalogObject != null && UGlobalParameters.CurrentUser.CatalogObject.Initialized; });
        while (enabled)
        {
            Dictionary<string, object> dict = new System.Collections.Generic.Dictionary<string, object>();
            dict.Add("count", 30);
            dict.Add("last_id", LastReadedNotisId);

            WWWHelper.AddCommonPartToRequest(dict, true);
            // Team members poll the team events endpoint, other users their own.
            string url = UGlobalParameters.CurrentUser.InTeam ? "/teams/events" : "/users/events";
            yield return WWWHelper.WWWPop(url, dict, delegate (string resp)
            {
                Hashtable json = JSON.JsonDecodeH(resp);
                if (json != null)
                {
                    Hashtable data = CUtility.TryGetHash(json, "data");
                    if (data != null)
                    {
                        var events = CUtility.TryGetArray(data, "events");
                        int notisCntFromServer = events != null ? events.Count : 0;
                        int notisCntFromCache = addToNextUpdate != null ? addToNextUpdate.Count : 0;

                        // Server events fill indices 0 to notisCntFromServer-1 and queued local
                        // ones follow; 2 events plus 1 queued gives length 3 with the local one at
                        // index 2. When both counts are zero nothing changes and lastNotices keeps
                        // the previous batch.
                        if (notisCntFromServer + notisCntFromCache > 0)
                        {
                            lastNotices = new Notification[notisCntFromServer + notisCntFromCache];
                            if (events != null)
                            {
                                for (int i = 0; i < events.Count; i++)
                                {
                                    lastNotices[i] = new Notification(events[i] as Hashtable);
                                }
                            }
                            if (addToNextUpdate != null)// добавим нотисы о локальных файлах
                            {
                                for (int i = 0; i < addToNextUpdate.Count; i++)
                                {
                                    lastNotices[notisCntFromServer + i] = addToNextUpdate[i];
                                }
                                addToNextUpdate.Clear();
                            }

                            if (requestedNotisIds == null)
                                requestedNotisIds = new List<int>();
                            List<Notification> newNotis = new List<Notification>();
                            for (int i = 0; i < lastNotices.Length; i++)
                            {
                                // A server entry counts as new when its type isn't None and its id
                                // hasn't been reported; local entries skip the ID check. Polling
                                // the same two events twice reports them once.
                                if (lastNotices[i].type != NotificationType.None && (i >= notisCntFromServer || !requestedNotisIds.Contains(lastNotices[i].id)))
                                {
                                    requestedNotisIds.Add(lastNotices[i].id);
                                    newNotis.Add(lastNotices[i]);
                                }
                            }

                            if (newNotis.Count > 0)
                            {
                                // Subscribers get only the new entries; the full batch stays in
                                // lastNotices for AddDelegate.
                                OnNotificationUpdate?.Invoke(newNotis.ToArray());
                                Debug.LogFormat("Has {0} new notices", newNotis.Count);
                            }


                        }
                    }
                }
            }, delegate (string err)
            {
                // A failed request changes no state; the loop still waits and polls again.
                if (err.Contains("[404]"))
                {// Нет новых нотисов
                }
            }, false, true, false);
            // The poll interval is fixed at 20 seconds, and enabled is rechecked only after this
            // wait.
            yield return new WaitForSeconds(20);
        }
    }

}
