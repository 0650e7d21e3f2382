/*
 * Maps supertype alias strings to icon textures, using one asset that is loaded lazily from
 * Resources under "DefaultSuperTypeIcons". A lookup scans superTypeIcons in order and returns the
 * icon of the first entry whose alias matches exactly. A null list or no match falls back to
 * defaultTypeTexture.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New UITSuperTypeIcons", menuName = "UITSuperTypeIcons", order = 52)]
public class UITSuperTypeIcons : ScriptableObject
{
    public List<AliasSupertypeSprite> superTypeIcons;
    public Texture2D defaultTypeTexture;

    /// <summary>
    /// The asset is cached after the first successful load; while it cannot be found, every access
    /// throws ArgumentNullException, so GetIconBySuperTypeAlias throws too instead of returning the
    /// default.
    /// </summary>
    static UITSuperTypeIcons defaultSupertTypeIcons;
    public static UITSuperTypeIcons DefaultSupertTypeIcons
    {
        get
        {
            if (defaultSupertTypeIcons == null)
            {
                defaultSupertTypeIcons = Resources.Load<UITSuperTypeIcons>("DefaultSuperTypeIcons");
            }

            if (defaultSupertTypeIcons == null)
            {
                throw new System.ArgumentNullException(nameof(UITSuperTypeIcons), "A DefaultSupertTypeIcons object must be created in the project or defaultElements must be set before use.");
            }
            return defaultSupertTypeIcons;
        }
    }

    public static Texture2D GetIconBySuperTypeAlias(string alias)
    {
        if(DefaultSupertTypeIcons.superTypeIcons == null)
            return DefaultSupertTypeIcons.defaultTypeTexture;
        for (int i = 0; i < DefaultSupertTypeIcons.superTypeIcons.Count; i++)
        {
            // string.Equals is ordinal and case-sensitive, so "Wall" does not match "wall"; with
            // duplicate aliases the earlier entry wins.
            if (DefaultSupertTypeIcons.superTypeIcons[i].alias.Equals(alias))
            {
                return DefaultSupertTypeIcons.superTypeIcons[i].icon;
            }
        }
        return DefaultSupertTypeIcons.defaultTypeTexture;
    }


    [Serializable]
    public struct AliasSupertypeSprite
    {
        public string alias;
        public Texture2D icon;
    }
}
