using UnityEngine;

// The sun and lighting presets that the server gives as banners of the group "lighting_presets"
// (SunControlGUI lists them; a preset's alias is saved in the flat's "sunPresetAlias").
public static class LightingPresetsManager
{
    const string PresetsGroup = "lighting_presets";

    public static bool Inited { get; private set; }

    public static DailyAdvice.Banner[] Presets { get; private set; } = new DailyAdvice.Banner[0];

    public static void Init()
    {
        CommonHelper.RunCoroutine(DailyAdvice.GetBannersByGroup(PresetsGroup, (res) =>
        {
            // A null result from the request still leaves an empty array, so Presets is never null
            // and callers can loop over it.
            Presets = res ?? new DailyAdvice.Banner[0];
            Inited = true;
        }));
    }
}
