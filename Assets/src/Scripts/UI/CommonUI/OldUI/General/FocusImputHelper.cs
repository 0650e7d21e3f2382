// https://stackoverflow.com/questions/36873625/unity-detect-if-input-field-component-has-focus 
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary> 
/// Tracks if the input field has focus. Whenever the focus changes, invoke a unity event. 
/// </summary> 
[RequireComponent(typeof(InputField))] 
public class FocusImputHelper : MonoBehaviour 
{

    #region private Properties

    private InputField m_InputField; 
    private bool inFocus; 

    #endregion private Properties

    public ButtonHelper.DataSendEvent OnSelect;
    public ButtonHelper.DataSendEvent OnDeselect;
    public ToggleHelper.ToggleEvent OnFocusChange;
       
    // Use this for initialization 
    void Start () 
    {
        m_InputField = GetComponent<InputField>();
        // Seeding from the field means no event fires on the first Update unless focus has
        // changed.
        inFocus = m_InputField.isFocused;
    }

    // Update is called once per frame 
    void Update () 
    {

        // Focus is polled every frame. OnFocusChange fires before OnSelect or OnDeselect for the
        // same change, and both of those pass the current text.
        if ((m_InputField.isFocused)!= inFocus)                
            OnFocusChange?.Invoke(m_InputField.isFocused);

        if (m_InputField.isFocused != inFocus)
        {
            if (m_InputField.isFocused) OnSelect?.Invoke(m_InputField.text);
            else OnDeselect?.Invoke(m_InputField.text);
        }

        // Stored after both checks so they compare against the same previous state.
        inFocus =  m_InputField.isFocused;

    } 
}
