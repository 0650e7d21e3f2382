using UnityEngine;
using UnityEngine.Events;

public class ButtonHelper : MonoBehaviour
{
    public string data;

    /// <summary>
    /// A concrete non-generic subclass lets Unity serialize the event, so listeners can be wired in
    /// the Inspector.
    /// </summary>
    [System.Serializable]
    public class DataSendEvent : UnityEvent<string>
    {}

    public DataSendEvent onDataSend = new DataSendEvent();

    /// <summary>
    /// Send data through UnityEvent in onDataSend
    /// </summary>
    public void OnButtonPress()
    {
        onDataSend.Invoke(data);
    }
}
