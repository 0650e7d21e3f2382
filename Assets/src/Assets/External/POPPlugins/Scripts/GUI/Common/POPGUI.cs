/*
 * Holds shared GUI textures and layout sizes set in the Inspector, and exposes the most recently
 * awakened instance through the static handler so other scripts can read them.
 */
using UnityEngine;

public class POPGui : MonoBehaviour
{
    public static POPGui handler;

    public Texture2D exp_pla;
    public Texture2D exp_top;
    public Texture2D exp_3d;
    public Texture2D exp_vid;
    public Texture2D exp_screenShot;
    public Texture2D tex_white;
    public Texture2D warning_icon;
    public Texture2D bend_icon;
    public Texture2D pipetka;

    public int lotBigSize = 105;
    public int bigHintSize = 250;
    public int lotInCatRow = 5;
    public int lotsInLotRow = 2;
    public int lotIconSize = 40;


    void Awake()
    {
        handler = this;
    }
}
