/*
 * Keeps the WELine objects that meet at this point, gives out ids from a shared static counter,
 * and records in colPoint and colLine any other point or wall it overlaps, found through trigger
 * events or through CheckCollisions. SetPosition asks every attached line to rebuild. The point
 * destroys itself once its last line is removed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WEPoint : MonoBehaviour
{
	private Transform tTransform;

	public List<WELine> lines = new List<WELine>();

	private int _id;

	private static int _idNum;

	public WEPoint colPoint;

	public WELine colLine;

	public int id
	{
		get => this._id;
		// Raises the shared counter to at least this id so later allocations skip it: with the
		// counter at 3, setting id 10 makes the next AllocateId return 11.
		set
		{
			this._id = value;
			AllocateId = this._id;
		}
	}

	public static int AllocateId
	{
		// Each read increments the counter, so reading it twice uses up two ids.
		get
		{
			return ++_idNum;
		}
		private set
		{
			_idNum = Mathf.Max(_idNum, value);
		}
	}

	public static void ResetIDNum()
	{
		_idNum = 0;
	}

	private void Awake()
	{
		this.tTransform = this.transform;
	}

	public void AddLine(WELine _l)
	{
		if (!(_l == null) && !this.lines.Contains(_l))
		{
			this.lines.Add(_l);
		}
	}

	private void OnTriggerEnter(Collider _col)
	{
		// A point is stored whenever it is hit, but a wall is stored only if it is not one of this
		// point's own lines and no point is already recorded.
		if (_col.gameObject.layer == LayerMask.NameToLayer("SimplePoint"))
		{
			this.colPoint = _col.GetComponent<WEPoint>();
		}
		else if (_col.gameObject.layer == LayerMask.NameToLayer("2DWalls") && !this.HasLine(_col.transform) && this.colPoint == null)
		{
			this.colLine = _col.GetComponent<WELine>();
		}
	}

	public void CheckCollisions()
	{
		if (!(this.tTransform == null))
		{
			// Casts from one unit behind the point along +z for ten units and skips this point's
			// own lines. When several qualifying hits come back, the last one in the array is
			// kept.
			RaycastHit[] raycastHits = Physics.RaycastAll(this.tTransform.position - Vector3.forward, Vector3.forward, 10f, LayerMask.GetMask(new string[] { "SimplePoint", "2DWalls" }));
			for (int i = 0; i < raycastHits.Length; i++)
			{
				if (!this.HasLine(raycastHits[i].transform))
				{
					WEPoint component = raycastHits[i].transform.GetComponent<WEPoint>();
					if (component != null && component != this)
					{
						this.colPoint = component;
					}
					WELine lineI = raycastHits[i].transform.GetComponent<WELine>();
					if (lineI != null)
					{
						this.colLine = lineI;
					}
				}
			}
		}
	}

	public bool HasLine(Transform _t)
	{
		for (int i = 0; i < this.lines.Count; i++)
		{
			if (this.lines[i].transform == _t)
			{
				return true;
			}
		}
		return false;
	}

	private void OnTriggerExit(Collider _col)
	{
		if (this.colPoint != null && _col == this.colPoint.GetComponent<Collider>())
		{
			this.colPoint = null;
		}
		if (this.colLine != null && _col == this.colLine.GetComponent<Collider>())
		{
			this.colLine = null;
		}
	}

	public void SetPosition(Vector3 _pos)
	{
		this.tTransform.position = _pos;
		this.RecountLines(false);
	}

	public void RecountLines(bool onlyUI = false)
	{
		for (int i = 0; i < this.lines.Count; i++)
		{
			this.lines[i].RecountMesh(onlyUI);
		}
	}

	public void RemoveLine(WELine _l)
	{
		if (_l == null)
		{
			for (int i = 0; i < this.lines.Count; i++)
			{
				// Passing null removes entries whose objects were destroyed; i is stepped back so
				// the entry that shifts into slot i is checked too.
				if (this.lines[i] == null)
				{
					this.lines.RemoveAt(i);
					i--;
				}
			}
		}
		else
		{
			this.lines.Remove(_l);
		}
		if (this.lines.Count == 0)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	public bool HasCommonLine(WEPoint _p)
	{
		if (_p.lines == null || _p.lines.Count == 0 || this.lines == null || this.lines.Count == 0)
		{
			return false;
		}
		for (int i = 0; i < this.lines.Count; i++)
		{
			if (this.lines[i].HasPoint(_p))
			{
				return true;
			}
		}
		return false;
	}

	public void CheckAfterDeleteLines()
	{
		if (this.lines.Count != 2)
		{
			return;
		}
		Vector3 toFirstEnd = this.lines[0].GetOtherpoint(this).transform.position - this.transform.position;
		Vector3 toSecondEnd = this.lines[1].GetOtherpoint(this).transform.position - this.transform.position;
		// Goes on only when the two lines leave in almost opposite directions, at an angle above
		// about 176 degrees, so this point sits in the middle of a nearly straight run.
		if (Vector3.Dot(toFirstEnd.normalized, toSecondEnd.normalized) > -0.998f)
		{
			return;
		}
		WELine keptLine = this.lines[0];
		WELine removedLine = this.lines[1];
		WEPoint otherpoint = removedLine.GetOtherpoint(this);
		// The kept line takes over the far end of the removed line, and that end point swaps the
		// removed line for the kept one. The removed line and this point are then destroyed.
		keptLine.ReplacePoint(this, otherpoint);
		otherpoint.lines.Remove(removedLine);
		otherpoint.AddLine(keptLine);
		this.lines.Remove(removedLine);
		UnityEngine.Object.Destroy(removedLine.gameObject);
		otherpoint.RecountLines(false);
		UnityEngine.Object.Destroy(base.gameObject);
	}

	public void DestroyThis()
	{
	}

	private void OnDestroy()
	{
	}
}
