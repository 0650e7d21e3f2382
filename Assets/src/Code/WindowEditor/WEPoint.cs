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
		set
		{
			this._id = value;
			AllocateId = this._id;
		}
	}

	public static int AllocateId
	{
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
			RaycastHit[] raycastHit2Ds = Physics.RaycastAll(this.tTransform.position - Vector3.forward, Vector3.forward, 10f, LayerMask.GetMask(new string[] { "SimplePoint", "2DWalls" }));
			for (int i = 0; i < raycastHit2Ds.Length; i++)
			{
				if (!this.HasLine(raycastHit2Ds[i].transform))
				{
					WEPoint component = raycastHit2Ds[i].transform.GetComponent<WEPoint>();
					if (component != null && component != this)
					{
						this.colPoint = component;
					}
					WELine lineI = raycastHit2Ds[i].transform.GetComponent<WELine>();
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
		Vector3 vector3 = this.lines[0].GetOtherpoint(this).transform.position - this.transform.position;
		Vector3 vector31 = this.lines[1].GetOtherpoint(this).transform.position - this.transform.position;
		if (Vector3.Dot(vector3.normalized, vector31.normalized) > -0.998f)
		{
			return;
		}
		WELine item = this.lines[0];
		WELine wELine = this.lines[1];
		WEPoint otherpoint = wELine.GetOtherpoint(this);
		item.ReplacePoint(this, otherpoint);
		otherpoint.lines.Remove(wELine);
		otherpoint.AddLine(item);
		this.lines.Remove(wELine);
		UnityEngine.Object.Destroy(wELine.gameObject);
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
