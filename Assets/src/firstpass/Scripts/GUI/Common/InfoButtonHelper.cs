/*
 * On enable, hides this object when DailyAdvice has no info point for bannerAlias; an empty alias
 * leaves it alone.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class InfoButtonHelper : MonoBehaviour
{
	public string bannerAlias = "";
    public void OnEnable()
    {
		if(!String.IsNullOrEmpty(bannerAlias))
        {
			gameObject.SetActive(DailyAdvice.HasInfoPoint(bannerAlias));
		}
    }
}
