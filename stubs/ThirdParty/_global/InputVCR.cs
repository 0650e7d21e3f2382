// Stand-in for the InputVCR community script (records and replays Unity input): here it passes the live UnityEngine.Input through.
using UnityEngine;

public class InputVCR : MonoBehaviour
{
    public static InputVCRMode mode = InputVCRMode.Passthru;

    static InputVCR instance;

    // The scene's recorder; made on first use when no scene object holds one.
    public static InputVCR handler
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject("InputVCR");
                instance = go.AddComponent<InputVCR>();
            }
            return instance;
        }
    }

    void Awake()
    {
        if (instance == null)
            instance = this;
    }

    public Vector3 mousePosition => Input.mousePosition;

    public string inputString => Input.inputString;

    public bool GetMouseButton(int button) => Input.GetMouseButton(button);

    public bool GetMouseButtonDown(int button) => Input.GetMouseButtonDown(button);

    public bool GetMouseButtonUp(int button) => Input.GetMouseButtonUp(button);

    public bool GetKey(KeyCode key) => Input.GetKey(key);

    public bool GetKeyDown(KeyCode key) => Input.GetKeyDown(key);

    public bool GetKeyUp(KeyCode key) => Input.GetKeyUp(key);

    public float GetAxis(string axisName) => Input.GetAxis(axisName);

    public bool GetButton(string buttonName) => Input.GetButton(buttonName);

    public bool GetButtonDown(string buttonName) => Input.GetButtonDown(buttonName);
}
