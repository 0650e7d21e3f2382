/*
 * On Start it uses the assigned Button, or the one on the same object, and records the inherited
 * action on each click.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class AnalitycsButtonHelper : AnalitycsElementHelper
{
    public Button myButton;

    private void Start()
    {
        if (myButton == null)
            myButton = gameObject.GetComponent<Button>();

        if (myButton != null)
            myButton.onClick.AddListener(SendEvent);
    }
}
