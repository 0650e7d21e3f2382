/*
 * Holds a shared table of tags, each with an id, color, name and active flag, and answers whether
 * a bitmask selects any inactive tag.
 */
using UnityEngine;

public class TagManager : MonoBehaviour
{
    public static TagManager handler;
    public struct Tag
    {
        public int id;
        public Color color;
        public string name;
        public bool active;
    }

    public static Tag[] tags;

    void Awake()
    {
        handler = this;
    }

    public static bool AnyOfInactive(int tagsMask)
    {
        if (tags == null || tags.Length == 0) return false;

        for (int i = 0; i < tags.Length; i++)
        {
            // Each tag id is a bit position: id 3 gives 8, so the mask 0b1010 includes that tag.
            int tagId = 1 << tags[i].id;
            if ((tagId & tagsMask) == tagId && !tags[i].active)
                return true;
        }
        return false;
    }
}
