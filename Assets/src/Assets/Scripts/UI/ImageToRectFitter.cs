/*
 * Sizes targetImage to keep its texture's aspect ratio while fully covering this RectTransform: it
 * matches one side and lets the other side overflow. It runs in Awake and again whenever this
 * rect's dimensions change.
 */
using UnityEngine;using UnityEngine.EventSystems;using UnityEngine.UI;
public class ImageToRectFitter : UIBehaviour
{
    /// <summary>
    /// 操作するImageコンポーネント
    /// </summary>
    public Image targetImage;

    RectTransform RectTransform;

    protected override void Awake()
    {
        RectTransform = (RectTransform)transform;
        OnChangeParentRectSize();
    }

    protected override void OnRectTransformDimensionsChange()
    {
        OnChangeParentRectSize();
    }

    /// <summary>
    /// 親RectTransformのサイズが変わった時
    /// </summary>
    private void OnChangeParentRectSize()
    {

        if (RectTransform != null)
        {
            if (targetImage != null && targetImage.sprite != null && targetImage.sprite.texture != null)
            {
                // 比率
                float retio = (float)targetImage.sprite.texture.height / targetImage.sprite.texture.width;
                // For example, a 100×200 texture gives a ratio of 2, and a 300×300 rect gives 1.
                // Since 2 > 1, the image becomes 300 wide and 600 tall.
                float parentRatio = (float)RectTransform.rect.height / RectTransform.rect.width;
                // 横で合わせる
                if (retio > parentRatio)
                {
                    targetImage.rectTransform.sizeDelta = new Vector2(RectTransform.rect.width,
                                                                      RectTransform.rect.width * retio);
                }
                // 縦で合わせる
                else
                {
                    targetImage.rectTransform.sizeDelta = new Vector2(RectTransform.rect.height / retio,
                                                                      RectTransform.rect.height);
                }
            }
        }
    }
}
