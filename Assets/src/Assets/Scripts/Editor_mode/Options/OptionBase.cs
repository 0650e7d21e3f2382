/*
 * Base for edit options: virtual Draw and two OnDone overloads, each empty unless overridden.
 */
using UnityEngine;

public class OptionBase : MonoBehaviour
{
	public virtual void Draw(Rect rect, ref Vector2 pos, GameObject target) { }
	public virtual void OnDone(GameObject target) { }
	public virtual void OnDone(AfterEditCallBackDelegate _com) { }
}
