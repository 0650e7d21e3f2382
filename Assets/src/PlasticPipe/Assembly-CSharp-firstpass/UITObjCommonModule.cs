/*
 * Base class for the object panel modules. It holds the panel root, its parent, and the object,
 * lot and GameObject currently shown. Show attaches the panel and subscribes UpdateValues to the
 * object's change event; Hide detaches and unsubscribes.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class UITObjCommonModule
{
	public VisualElement main;

	public VisualElement parent;

	public bool inited;

	public POPObject myObj;

	public Lot myLot;

	public GameObject clickedGO;

	public bool in3D;

	public SurfacedObject surfObject
	{
		get
		{
			if (myObj != null && myObj is SurfacedObject)
			{
				return myObj as SurfacedObject;
			}
			return null;
		}
	}

	public virtual void Init(VisualElement _parent)
	{
		if (!inited)
		{
			parent = _parent;
			inited = true;
		}
	}

	public virtual void Show()
	{
		if (parent != null && !parent.Contains(main))
		{
			parent.Add(main);
		}
	}

	public virtual void Show(POPObject pObject)
	{
		Show(pObject, URGui.in3D);
	}

	/// <summary>
	/// clickedGO prefers the instance GameObject and falls back to the object's own GameObject.
	/// </summary>
	public virtual void Show(POPObject pObject, bool in3D)
	{
		parent?.Add(main);
		myObj = pObject;
		myLot = pObject.lot;
		this.in3D = in3D;
		myObj.OnObjectChange += UpdateValues;
		if (pObject.instanceGO != null)
		{
			clickedGO = pObject.instanceGO;
		}
		else
		{
			clickedGO = pObject.gameObject;
		}
	}

	public virtual void UpdateValues()
	{
	}

	public virtual void Hide()
	{
		main.RemoveFromHierarchy();
		if (myObj != null)
		{
			myObj.OnObjectChange -= UpdateValues;
		}
	}
}
