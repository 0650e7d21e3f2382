/*
 * Shows a caption plus either an image preview or a text block; SetPrevTexture builds a sprite
 * from a texture and SetTextBlock switches to text, while DestroyThis removes the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class PreviewGUIController : MonoBehaviour
{
    public Image prev;
    public GameObject textBlock;
    public Text text;
    public Text caption;

    void SetPrevTexture( Texture t )
    {
        try
        {
            prev.sprite = Sprite.Create( t as Texture2D, new Rect( 0, 0, t.width, t.height ), new Vector2( t.width * 0.5f, t.height * 0.5f ) );
            prev.gameObject.SetActive( true );
        }
        catch ( System.Exception e )
        {
            Debug.LogWarning( "Create sprite error: " + e.Message );
        }
        // The text block is hidden even when sprite creation fails, so a failed texture does not
        // leave the text visible.
        textBlock.SetActive( false );
    }

    void SetCaption( string _text )
    {
        caption.text = _text;
    }

    void SetTextBlock( string _text )
    {
        prev.gameObject.SetActive( false );

        textBlock.SetActive( true );

        text.text = _text;
    }

    public void DestroyThis()
    {
        Destroy( gameObject );
    }
}
