/*
 * Holds the banner window's preview image, button and canvas group, and stores itself in the
 * static handler on Awake so other code can reach it.
 */
using static DailyAdvice;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BannerManager : MonoBehaviour
{
    public GameObject window;
    public Image preview;
    public Button button;
    public CanvasGroup cg;

    List<Banner> banners;
    Banner currentBanner;
    Banner preloadingBanner;
    private void Awake()
    {
        handler = this;
    }

    public static BannerManager handler;
    public void ShowBanners(Banner[] banners)
    {
    }
}
