using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The help hints of the interface (a picture or video, a title, a description and a hot key for an alias),
// given by the server as banners of the group "helpers".
public static class HelperContent
{
    const string HelpersGroup = "helpers";

    static Dictionary<string, HelperElement> elements = new Dictionary<string, HelperElement>();

    public static IEnumerator Init()
    {
        DailyAdvice.Banner[] banners = null;
        yield return DailyAdvice.GetBannersByGroup(HelpersGroup, (res) => banners = res);
        if (banners == null)
        {
            Debug.Log("No helpers content loaded");
            yield break;
        }
        // Results go into a new dictionary that replaces the old one only at the end, so lookups
        // made during the download see the previous set, and a failed load leaves it as it was.
        var loaded = new Dictionary<string, HelperElement>();
        foreach (var b in banners)
        {
            // Banners without an alias are skipped, and with a duplicate alias the later banner
            // wins.
            if (b == null || string.IsNullOrEmpty(b.alias))
                continue;
            loaded[b.alias] = new HelperElement
            {
                alias = b.alias,
                title = b.caption,
                description = b.description,
                urlPreview = b.image,
                urlVideo = b.video,
                urlPage = b.actionUrl,
                hotkey = b.GetOption("hotkey", string.Empty)
            };
        }
        elements = loaded;
    }

    public static HelperElement GetElementByAlias(string alias)
    {
        // Null or empty aliases return null here, because Dictionary lookups throw on a null key.
        if (string.IsNullOrEmpty(alias))
            return null;
        return elements.TryGetValue(alias, out HelperElement el) ? el : null;
    }
}

public class HelperElement
{
    public string alias;
    public string title;
    public string description;
    public string hotkey;
    public string urlPreview;
    public string urlVideo;
    public string urlPage;
}
