/*
 * Holds one room type's captions, alias, options, colour and id. Caption returns caption when
 * there are no translations, and otherwise looks up UGlobalParameters.lang in i18captions, passing
 * caption as the fallback.
 */
using System.Collections;

public class RoomTypeSettings
{
    public string caption;
    public string alias;
    public string options;
    public UnityEngine.Color color;
    public int id;
    public Hashtable i18captions = null;

    public string Caption
    {
        get
        {
            if (i18captions == null)
            {
                return caption;
            }
            return CUtility.TryGetString(i18captions, UGlobalParameters.lang, caption);
        }
    }
}
