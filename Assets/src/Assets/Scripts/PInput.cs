/*
 * Awake registers the latest instance as the static handler, and MouseState pairs a button number
 * with a state.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PInput : MonoBehaviour
{
	public static PInput handler = null;

	private PInputMode mode;

	void Awake()
	{
		handler = this;
	}

	void Start () 
	{
	
	}

	void Update()
	{

	}
}

public class MouseState
{
	public int buttonNumber;
	public int state;
}
