/*
 * Shows a queue of release-note banners in a modal window, one at a time, and remembers which
 * banners the user chose to hide. A static handler set in Awake is the entry point for static
 * callers. CheckForNews waits for the next update-download event, then a coroutine waits until the
 * UI and user are ready before calling DailyAdvice.ShowReleaseNotes. ReceveBanners stores the
 * list, shows the first visible banner and preloads the other banners' images. Each banner's last
 * button chains to ShowNext, so the queue advances from the window itself; single info-point
 * banners are either shown here or passed to the web UI by alias.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Events;
using System.Linq;

public class ReleaseNoteManager : MonoBehaviour
{
    /// <summary>
    /// Aliases in this list always use the local window in ShowInfoPointBanner, even when the
    /// client config enables banners in the web UI.
    /// </summary>
    private static readonly List<string> excludeBanners = new List<string> { "lockproject", "from_professional_to_start" };

    public string tempRes = "";

    public static ReleaseNoteManager handler;
    public GameObject window;
    public GameObject locker;

    public Image preview;
    public Button button;
    List<GameObject> buttons = new List<GameObject>();

    public Toggle dontShowToggle;
    public CanvasGroup cg;
    public PointerGUIHelper pgHelper;

    public static bool IsShowed
    {
        get
        {
            // Unity's bool check on objects is false for destroyed objects as well as null, so a
            // destroyed handler or window reads as not shown.
            if ( !handler || !handler.window )
                return false;

            return handler.window.activeSelf;
        }
    }

    private List<DailyAdvice.Banner> banners;

    private DailyAdvice.Banner currentBanner;
    private DailyAdvice.Banner preloadingBanner;

    private string[] buttonCaps;
    private string[] buttonLinks;

    void Awake()
    {
        handler = this;
        ProjectsManager.SubscribeOnCurrentProjectChange( OnCurrentProjectChange, false );
    }

    /// <summary>
    /// Unsubscribes itself after the first call, so the 32-to-64-bit check runs only on the first
    /// project change after Awake.
    /// </summary>
    private void OnCurrentProjectChange( Project project )
    {
        ShowBannerMove32To64();
        ProjectsManager.UnSubscribeOnCurrentProjectChange( OnCurrentProjectChange );
    }

    /// <summary>
    /// Kept in a field because the update event handler takes no arguments; the value from the
    /// latest CheckForNews call is the one used.
    /// </summary>
    bool _checkOnAlreadyViewed = false;
    public static void CheckForNews( bool checkOnAlreadyViewed )
    {
        if ( !handler )
            return;
        handler._checkOnAlreadyViewed = checkOnAlreadyViewed;
        UpdateManager.PostUpdateDownload += handler.ObserveToDownloadUpdate;
    }

    public void CheckForNewsUI()
    {
        DailyAdvice.ShowReleaseNotes( false );
    }

    /// <summary>
    /// Removes itself after firing, so each subscription starts at most one release-notes check.
    /// </summary>
    void ObserveToDownloadUpdate()
    {
        StartCoroutine( WaitForStartChecking( _checkOnAlreadyViewed ) );
        UpdateManager.PostUpdateDownload -= ObserveToDownloadUpdate;
    }

    IEnumerator WaitForStartChecking( bool checkOnAlreadyViewed )
    {
        // Each condition is polled once per frame, in this order, and a further half second passes
        // before the notes are requested.
        while ( !GLobalUI.enableGlobalUI )
        {
            yield return null;
        }

        while ( !UIAPI.Inited )
        {
            yield return null;
        }

        while ( !UGlobalParameters.CurrentUser.Initialized )
            yield return null;

        yield return new WaitForSeconds( 0.5f );

        DailyAdvice.ShowReleaseNotes( checkOnAlreadyViewed );
    }

    private void ReceveBanners( DailyAdvice.Banner[] _res )
    {
        // A null array is ignored and leaves any earlier list untouched.
        if ( _res == null )
            return;
        banners = _res.ToList();
        // ShowNext runs first and removes the shown banner from the list, so the preload loop
        // covers only the banners still waiting.
        ShowNext();
        StartCoroutine( PreloadBanners() );
    }

    IEnumerator ShowBanner( DailyAdvice.Banner _b, UnityAction _buttonaction, bool _isLast = false )
    {
        if ( _b == null )
            yield break;
        currentBanner = _b;
        window.SetActive( true );
        locker.SetActive( true );

        // Buttons from the previous banner are destroyed so template clones do not pile up under
        // the template's parent.
        if ( buttons != null )
        {
            for ( int i = 0; i < buttons.Count; i++ )
            {
                DestroyImmediate( buttons[i] );
            }
        }
        buttons = new List<GameObject>();


        if ( !string.IsNullOrEmpty( _b.buttonCaption ) )
        {
            // Captions and URLs pair by index: caption "Later|Read" with actionUrl "|u" gives
            // "Later", which only closes, and "Read", which closes, runs the chained action if one
            // is given, and opens u.
            buttonCaps = _b.buttonCaption.Split( '|' );
            buttonLinks = _b.actionUrl.Split( '|' );
            for ( int i = 0; i < buttonCaps.Length; i++ )
            {
                GameObject g = Instantiate( button.gameObject, button.transform.parent );
                g.SetActive( true );
                g.SendMessage( "SetTextWithName", new KeyValuePair<string, string>( "ButtonText", buttonCaps[i] ), SendMessageOptions.DontRequireReceiver );
                Button b = g.GetComponentInChildren<Button>();
                if ( b != null )
                {
                    b.onClick.AddListener( CloseWindow );
                    // Only the last button gets the chained action, so in a queue only that button
                    // moves on to the next banner.
                    if ( i == buttonCaps.Length - 1 && _buttonaction != null )
                    {
                        b.onClick.AddListener( _buttonaction );
                    }
                    if ( buttonLinks.Length > i && !string.IsNullOrEmpty( buttonLinks[i] ) )
                    {
                        string url = buttonLinks[i];
                        b.onClick.AddListener( () =>
                        {
                            URGui.OpenURLStatic( url );
                        } );
                    }
                    buttons.Add( g );
                }
                else
                {
                    // A clone without a Button is destroyed and not tracked.
                    DestroyImmediate( g );
                }

            }
        }
        else
        {
            GameObject g = Instantiate( button.gameObject, button.transform.parent );
            g.SetActive( true );
            g.transform.SetAsFirstSibling();
            Button b = g.GetComponentInChildren<Button>();
            // With no caption, one default button is placed first: on the last banner it reads
            // "got it" and closes the window; otherwise it gets the "next" label and does not
            // close, because the chained ShowNext reuses the open window.
            if ( _isLast )
            {

                g.BroadcastMessage( "SetTextWithName", new KeyValuePair<string, string>( "ButtonText", LanguageManager.GetTranslateWord( "got it" ) ), SendMessageOptions.DontRequireReceiver );
                if ( b != null )
                    b.onClick.AddListener( CloseWindow );
            }
            else
            {
                g.BroadcastMessage( "SetTextWithName", new KeyValuePair<string, string>( "ButtonText", LanguageManager.GetTranslateWord( "20_next" ) ), SendMessageOptions.DontRequireReceiver );
            }
            if ( b != null && _buttonaction != null )
            {
                b.onClick.AddListener( _buttonaction );
            }
            buttons.Add( g );
        }

        window.BroadcastMessage( "SetTextWithName", new KeyValuePair<string, string>( "Caption", _b.caption ), SendMessageOptions.DontRequireReceiver );
        window.BroadcastMessage( "SetTextWithName", new KeyValuePair<string, string>( "Description", _b.description ), SendMessageOptions.DontRequireReceiver );

        // The window stays non-interactable until the image is applied, and the locker stays
        // active until the end of this coroutine.
        cg.interactable = false;
        dontShowToggle.gameObject.SetActive( _b.HasTag( "canBeDisable" ) );
        pgHelper.enabled = !string.IsNullOrEmpty( _b.video );
        dontShowToggle.SetValue( false );

        // If PreloadBanners is fetching this banner's image right now, wait for that load to
        // finish before loading it here.
        while ( preloadingBanner == _b )
            yield return null;

        if ( !string.IsNullOrEmpty( _b.image ) )
            yield return LoadManager.LoadGUITexture( _b.image, ( Texture _t ) =>
            {
                preview.SetTextureToImage( _t as Texture2D );
                cg.interactable = true;
            } );
        else
        {
            cg.interactable = true;
        }

        // Banners with showCount -1 are not reported as shown, matching ShowInfoPointBanner, which
        // skips its show-count limit for them.
        if ( _b.showCount != -1 )
            DailyAdvice.ShowedBanner( _b.alias );
        locker.SetActive( false );
    }

    public void OpenPreviewLink()
    {
        if ( currentBanner != null && !string.IsNullOrEmpty( currentBanner.video ) )
            URGui.OpenURLStatic( currentBanner.video );
    }

    public void OnDontShow( bool _value )
    {
        // The setting is a comma-separated alias list with a trailing comma, such as "a,b,".
        // Clearing b splits it into "a", "b" and "", drops every "b" entry and stores "a,".
        string s = ProfileManager.GetSetting( "dontShowBanners", "" );
        if ( currentBanner != null && _value && !IsBannerHidden( currentBanner ) )
            s += currentBanner.alias + ",";
        else if ( currentBanner != null && !_value )
            s = string.Join( ",", s.Split( ',' ).Where( a => a != currentBanner.alias ) );
        ProfileManager.SetSetting( "dontShowBanners", s );
    }

    public bool IsBannerHidden( DailyAdvice.Banner _b )
    {
        // A null banner counts as hidden, so ShowNext discards it.
        if ( _b == null )
            return true;
        return IsBannerHidden( _b.alias );
    }

    public bool IsBannerHidden( string _alias )
    {
        string s = ProfileManager.GetSetting( "dontShowBanners", "" );
        // An empty setting hides nothing; otherwise the alias must match a list entry exactly.
        if ( string.IsNullOrEmpty( s ) )
            return false;
        return s.Split( ',' ).Contains( _alias );
    }

    public void ShowNext()
    {
        // Drops hidden banners from the front of the queue; if none are left the window is closed.
        while ( true )
        {
            if ( banners.Count == 0 )
            {
                window.SetActive( false );
                return;
            }

            if ( !IsBannerHidden( banners[0] ) )
                break;

            banners.RemoveAt( 0 );
        }

        // The banner counts as last when it is the only one left. StartCoroutine runs ShowBanner
        // up to its first yield, so currentBanner is already set when the entry is removed on the
        // next line.
        StartCoroutine( ShowBanner( banners[0], ShowNext, banners.Count == 1 ) );
        banners.RemoveAt( 0 );
    }

    IEnumerator PreloadBanners()
    {
        if ( banners == null || banners.Count == 0 )
            yield break;

        // Images load one after another, and preloadingBanner marks the one in flight so
        // ShowBanner can wait for it; the loaded texture is discarded here.
        for ( int i = 0; i < banners.Count; i++ )
        {
            if ( !string.IsNullOrEmpty( banners[i].image ) && banners[i] != currentBanner )
            {
                preloadingBanner = banners[i];
                yield return LoadManager.LoadGUITexture( banners[i].image, ( Texture _t ) => { } );
                preloadingBanner = null;
            }
        }
    }

    public static void ShowInfoPointBanner( string _alias, UnityAction _buttonAction = null )
    {
        if ( handler == null || handler.IsBannerHidden( _alias ) )
            return;

        DailyAdvice.Banner tBanner = DailyAdvice.GetInfoPoint( _alias );
        // For example, with showCount 3 and a shown count of 3 the banner is skipped; a showCount
        // of -1 never hits this limit.
        if ( tBanner != null && tBanner.showCount != -1 && tBanner.showCount <= DailyAdvice.BannerShown( tBanner.alias ) )
            return;

        if ( excludeBanners.Contains( _alias ) || !UGlobalParameters.clientConfig.showBannersInWebUI )
        {
            // The info point is looked up again; if it is null, ShowBanner exits at once and
            // nothing is shown.
            CommonHelper.RunCoroutine( handler.ShowBanner( DailyAdvice.GetInfoPoint( _alias ), _buttonAction, true ) );
        }
        else
        {
            Hashtable data = new Hashtable();
            data.Add( "alias", _alias );
            // The web UI gets only the alias, and the banner is recorded as shown right away
            // instead of after display.
            UIAPI.UIShowBannerAlias( _alias );
            DailyAdvice.ShowedBanner( _alias );
        }
    }

    /// <summary>
    /// Sends the horizontal position as a fraction of screen width. Unlike the public static
    /// overload, it checks neither hidden aliases nor show counts.
    /// </summary>
    private void ShowInfoPointBanner( string _alias, float _pos )
    {
        Hashtable data = new Hashtable();
        data.Add( "alias", _alias );
        data.Add( "position-left", _pos );
        UIAPI.UIShowBannerAlias( data );
        DailyAdvice.ShowedBanner( _alias );
    }

    public void ShowInfoBanneraByAlias( string _alias )
    {
        ShowInfoPointBanner( _alias );
    }

    public void ShowInfoBanneraByAlias( string _alias, RectTransform rectTransform )
    {
        AnalitycsSender.AddAction( "uiclick.help", _alias, true );
        if ( rectTransform != null )
            ShowInfoPointBanner( _alias, rectTransform.position.x / Screen.width );
        else
            ShowInfoPointBanner( _alias );
    }

    public  void ShowInfoBanneraByAlias( string _alias, UnityEngine.UIElements.VisualElement _button )
    {
        AnalitycsSender.AddAction( "uiclick.help", _alias, true );
        if ( _button != null )
            ShowInfoPointBanner( _alias, _button.worldBound.x * UITMain.uiScale / Screen.width );
        else
            ShowInfoPointBanner( _alias );
    }

    static int moveTo64ShowsCout = 0;
    public void CloseWindow()
    {
        window.SetActive( false );
    }

    private static void ShowBannerMove32To64()
    {
        Debug.Log( "ShowBannerMove32To64 1" );
        // Shown only to a 32-bit process on a 64-bit OS, and at most once per run, since the
        // counter is static and is never reset.
        if ( System.Environment.Is64BitProcess )
            return;

        Debug.Log( $"ShowBannerMove32To64 2: {SystemInfo.operatingSystem}" );
        if ( !System.Environment.Is64BitOperatingSystem )
            return;

        Debug.Log( $"ShowBannerMove32To64 3: {moveTo64ShowsCout} count" );
        if ( moveTo64ShowsCout > 0 )
            return;

        moveTo64ShowsCout++;
        Debug.Log( $"ShowBannerMove32To64 Show" );
        ShowInfoPointBanner( "move_win32_to_64" );
    }
}
