/*
 * Raises OnBecamVisible or OnBecamInvisible when a RectTransform moves onto or off the screen.
 * Checks run on every change of an assigned ScrollRect, or on every frame when no ScrollRect is
 * set. A rectangle counts as visible when any of its four world corners falls inside the rectangle
 * from (0,0) to (Screen.width, Screen.height).
 */
using System;
using UnityEngine;
 
using UnityEngine.UI;
 
public class RectTransformVisibleEvent : MonoBehaviour
{
	public bool checkVerticalFirst;
	public ProjectsViewer.NoParamsEvent OnBecamVisible, OnBecamInvisible;
	private RectTransform myRectTransform;
	/// <summary>
	/// Starts as true, so the first check in Awake fires OnBecamInvisible only when the rect starts
	/// off screen; a rect that starts visible fires nothing.
	/// </summary>
	private bool prevVisible = true;
	
	public ScrollRect scroll;
	
	private void Awake ()
	{
		myRectTransform = transform as RectTransform;
		if(scroll != null)
			scroll.onValueChanged.AddListener( OnScrollChange );
		// Runs once on start so prevVisible matches the real state before any scrolling.
		OnScrollChange(Vector2.zero);
	}
	
	private void Update()
	{
		// Without a ScrollRect there is no change event, so visibility is polled every frame
		// instead.
		if(scroll == null)
			OnScrollChange(Vector2.zero);
	}
	
	private void OnDestroy()
	{
		if(scroll != null)
			scroll.onValueChanged.RemoveListener( OnScrollChange );
	}
	
	public void OnScrollChange(Vector2 _v)
	{
		var nv = IsVisibleFrom();
		if(nv != prevVisible)
		{
			if(nv)
				OnBecamVisible?.Invoke();
			else
				OnBecamInvisible?.Invoke();
		}
		prevVisible = nv;
	}
	
	private Vector3[] objectCorners = new Vector3[4];
    public bool IsVisibleFrom()
    {
		if(checkVerticalFirst && !VisibleVertical())
			return false;
		
		var screen = new Rect(0f, 0f, Screen.width, Screen.height);
        myRectTransform.GetWorldCorners(objectCorners);
 
        // Corners are tested as pixel positions; the z coordinate is dropped when each corner
        // becomes a Vector2 for Rect.Contains.
        for (int i = 0; i < objectCorners.Length; i++)
        {
            if (screen.Contains(objectCorners[i]))
            {
                return true;
            }
        }
        return false;
    }
	
	public bool VisibleVertical()
	{
		if(myRectTransform.position.y >= 0f || myRectTransform.position.y <= Screen.height)
			return true;
		if(myRectTransform.position.y + myRectTransform.rect.height >= 0f || myRectTransform.rect.height + myRectTransform.position.y <= Screen.height)
			return true;
		return false;
	}
}
