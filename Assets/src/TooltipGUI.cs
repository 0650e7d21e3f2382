using UnityEngine;
 
using UnityEngine.UI;

public class TooltipGUI : MonoBehaviour
{
	public GameObject tooltipObj, tooltipParent;
	public static TooltipGUI handler; 	// singleton-переменная
	public bool drawTooltip = false;
	public GameObject selectableParent;
	
	private Text text;

	private void Awake ()
	{
		// The last TooltipGUI to wake becomes the handler.
		handler = this;
		text = tooltipObj.GetComponentInChildren<Text>(true);
	}
	
	public void SetTextTooltip(string _text, GameObject _sel)
	{
		
		SetTextTooltip(_text, 14, _sel);
	}
	
	public void SetTextTooltip(string _text, int _textSize, GameObject _sel)
	{
		if(tooltipObj == null)
			return;
		
		selectableParent = _sel;
		tooltipObj.SetActive(true);
		
		// Delivered by message, so any child component with these methods updates. A tooltip with
		// no receiver raises no error.
		tooltipObj.BroadcastMessage("SetText_GES", _text, SendMessageOptions.DontRequireReceiver);
		tooltipObj.BroadcastMessage("SetTextSize", _textSize, SendMessageOptions.DontRequireReceiver);
		
		drawTooltip = true;
	}
	
	public void RemoveTextTooltip()
	{
		if(tooltipObj == null)
			return;
		
		drawTooltip = false;
		
		tooltipObj.SetActive(false);
	}
	
	private void Update()
	{
		// Функция работает, только если нельзя одновременно нажимать на две кнопки
		if(tooltipObj != null && drawTooltip)
		{
			// The tooltip hides when its owner is destroyed or hidden.
			if(selectableParent == null || !selectableParent.activeInHierarchy)
			{
				
				RemoveTextTooltip();
				return;
			}
			
			if(text != null)
			{
				// Text shorter than 3 characters counts as no tooltip.
				if(string.IsNullOrEmpty(text.text) || text.text.Length < 3)
				{
					RemoveTextTooltip();
					return;
				}
			}
			
			var rectTransform = tooltipObj.transform as RectTransform;
			var vc = InputVCR.handler.mousePosition;
			
			//попросту не ставим курсор по середине
			vc.x -= 5;
			vc.y -= 25;
			
			// Получаем параметры для расчета, чтобы подсказка не вылезала за экран

			float width = rectTransform.rect.width * tooltipObj.transform.lossyScale.x;
			float height = rectTransform.rect.height * tooltipObj.transform.lossyScale.y;
			
			//перемещаем к курсору
			if(vc.x > Screen.width - width)
				vc.x -= width - 10;
				
			// Near the bottom edge the tooltip moves above the cursor instead.
			if(vc.y < height)//если высота по экрану выйдет за экран показываем его ещё выше 
				vc.y = vc.y + height + 31; 

			// The final clamp keeps the whole tooltip on screen after the flips.
			vc.x = Mathf.Clamp(vc.x, 0, Screen.width - width);
			vc.y = Mathf.Clamp(vc.y, 0, Screen.height - height);
			
			tooltipObj.transform.position = vc;
		}
	}
}
