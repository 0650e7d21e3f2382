/*
 * Stores a centre offset read from text and marks it in the scene with a small green gizmo sphere.
 */
using UnityEngine;

public class ExtShiftCenter : MonoBehaviour
{
	public Vector3 shiftCenter = Vector3.zero;

	/// <summary>
	/// Expects "prefix:x,y,z". For example, "c:0,0.5,0" gives (0, 0.5, 0), and text after a second
	/// colon is ignored.
	/// </summary>
	void SetValue(string _s)
	{
		if (string.IsNullOrEmpty(_s)) return;
		string[] subSplit = _s.Split(':');
		if (subSplit.Length > 1)
		{
			shiftCenter = GetV3FromString(subSplit[1]);
		}
	}

	/// <summary>
	/// Any count other than three parts gives a zero vector, while a part that is not a number
	/// makes float.Parse throw.
	/// </summary>
	Vector3 GetV3FromString(string _s)
	{
		if (string.IsNullOrEmpty(_s)) return Vector3.zero;
		string[] subSplit = _s.Split(',');
		if (subSplit.Length == 3)
		{
			return new Vector3(float.Parse(subSplit[0]), float.Parse(subSplit[1]), float.Parse(subSplit[2]));
		}
		else
		{
			return Vector3.zero;
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.green;
		Gizmos.DrawSphere(transform.position + shiftCenter, 0.02f);
	}
}
