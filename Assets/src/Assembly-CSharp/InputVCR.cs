using System.Collections.Generic;
using System.Globalization;
using DravoLix;
using UnityEngine;

/// <summary>
/// What InputVCR does with the input: passes the live input through, records it, or plays a recording back.
/// </summary>
public enum InputVCRMode
{
    Passthru,
    Record,
    Playback
}

/// <summary>
/// All input of the application goes through InputVCR.handler. Live (Passthru) it answers from UnityEngine.Input.
/// In Record mode it also writes, each frame, the state of the mouse and of every key, button and axis the
/// application has asked for into a DravoLix.pRecording; in Playback mode it answers from such a recording,
/// one recorded frame per frame (ReplayManager then simulates the UI events), and goes live at its end.
/// </summary>
public class InputVCR : MonoBehaviour
{
    // pInputInfo.inputType of the recorded entries
    const int MousePositionInput = 0;
    const int MouseButtonInput = 1;
    const int KeyInput = 2;
    const int AxisInput = 3;
    const int ButtonInput = 4;
    const int InputStringInput = 5;

    static InputVCR _handler;

    static InputVCRMode _mode = InputVCRMode.Passthru;

    /// <summary>Switching to Record starts a new recording; switching to Playback plays handler.recording from its first frame.</summary>
    public static InputVCRMode mode
    {
        get { return _mode; }
        set
        {
            if (value == _mode)
                return;
            // Keys, buttons and axes already gathered in the recorded sets stay; a new recording
            // writes them from its first frame.
            if (value == InputVCRMode.Record)
                handler.recording = new pRecording();
            else if (value == InputVCRMode.Playback)
                handler.playFrame = 0;
            _mode = value;
        }
    }

    /// <summary>The input of the application; made on first use, it lives across scenes.</summary>
    public static InputVCR handler
    {
        get
        {
            // Unity's null check is also true after the object was destroyed, so a new handler is
            // made then.
            if (_handler == null)
            {
                GameObject go = new GameObject("InputVCR");
                DontDestroyOnLoad(go);
                _handler = go.AddComponent<InputVCR>();
            }
            return _handler;
        }
    }

    /// <summary>The recording written in Record mode or played in Playback mode.</summary>
    public pRecording recording = new pRecording();

    int playFrame;
    pRecordingFrame recordFrame = new pRecordingFrame();
    readonly HashSet<KeyCode> recordedKeys = new HashSet<KeyCode>();
    readonly HashSet<int> recordedMouseButtons = new HashSet<int>();
    readonly HashSet<string> recordedAxes = new HashSet<string>();
    readonly HashSet<string> recordedButtons = new HashSet<string>();

    void Awake()
    {
        // Only the first instance becomes the handler; later ones never replace it.
        if (_handler == null)
            _handler = this;
    }

    void LateUpdate()
    {
        // Running in LateUpdate means every Update of the frame has already queried its input, so
        // inputs first asked for this frame are written in this same frame.
        if (mode == InputVCRMode.Record)
            WriteFrame();
        else if (mode == InputVCRMode.Playback && ++playFrame >= recording.frames.Count)
            _mode = InputVCRMode.Passthru;
    }

    void WriteFrame()
    {
        // Filled only once per recording, from the first written frame.
        if (recording.frameRate == 0)
            recording.frameRate = Application.targetFrameRate;
        Vector3 m = Input.mousePosition;
        // "R" with the invariant culture writes round-trippable floats with '.' decimals, as
        // "x;y;z", for example "512;384.5;0".
        Add(MousePositionInput, "", m.x.ToString("R", CultureInfo.InvariantCulture) + ";" + m.y.ToString("R", CultureInfo.InvariantCulture) + ";" + m.z.ToString("R", CultureInfo.InvariantCulture));
        // Only inputs asked for at least once in Record mode are written. One first queried later
        // is missing from earlier frames and plays back as released there.
        foreach (int b in recordedMouseButtons)
            recordFrame.inputs.Add(new pInputInfo { inputType = MouseButtonInput, mouseButtonNum = b, buttonState = Input.GetMouseButton(b) });
        foreach (KeyCode k in recordedKeys)
            recordFrame.inputs.Add(new pInputInfo { inputType = KeyInput, keyCode = k.ToString(), buttonState = Input.GetKey(k) });
        foreach (string a in recordedAxes)
            Add(AxisInput, a, Input.GetAxis(a).ToString("R", CultureInfo.InvariantCulture));
        foreach (string b in recordedButtons)
            recordFrame.inputs.Add(new pInputInfo { inputType = ButtonInput, inputName = b, buttonState = Input.GetButton(b) });
        // Written only when there was text; playback answers an empty string for frames without
        // it.
        if (!string.IsNullOrEmpty(Input.inputString))
            Add(InputStringInput, "", Input.inputString);
        recording.frames.Add(recordFrame);
        // A fresh frame object, so the one just added to the recording is not changed by the next
        // frame.
        recordFrame = new pRecordingFrame();
    }

    void Add(int type, string name, string value)
    {
        recordFrame.inputs.Add(new pInputInfo { inputType = type, inputName = name, axisValue = value });
    }

    bool Playing { get { return mode == InputVCRMode.Playback && playFrame < recording.frames.Count; } }

    pInputInfo Find(int frame, int type, System.Predicate<pInputInfo> match)
    {
        // Frames outside the recording yield null. At playFrame 0 the previous frame is -1, so an
        // input held in the first frame counts as just pressed.
        if (frame < 0 || frame >= recording.frames.Count)
            return null;
        List<pInputInfo> inputs = recording.frames[frame].inputs;
        for (int i = 0; i < inputs.Count; i++)
            if (inputs[i].inputType == type && (match == null || match(inputs[i])))
                return inputs[i];
        return null;
    }

    bool Recorded(int frame, int type, System.Predicate<pInputInfo> match)
    {
        pInputInfo info = Find(frame, type, match);
        return info != null && info.buttonState;
    }

    public Vector3 mousePosition
    {
        get
        {
            if (!Playing)
                return Input.mousePosition;
            pInputInfo info = Find(playFrame, MousePositionInput, null);
            if (info == null)
                return Vector3.zero;
            // Expects the three-part "x;y;z" form written by WriteFrame.
            string[] v = info.axisValue.Split(';');
            return new Vector3(float.Parse(v[0], CultureInfo.InvariantCulture), float.Parse(v[1], CultureInfo.InvariantCulture), float.Parse(v[2], CultureInfo.InvariantCulture));
        }
    }

    public string inputString
    {
        get
        {
            if (!Playing)
                return Input.inputString;
            pInputInfo info = Find(playFrame, InputStringInput, null);
            return info == null ? string.Empty : info.axisValue;
        }
    }

    bool MouseButtonAt(int frame, int button)
    {
        return Recorded(frame, MouseButtonInput, i => i.mouseButtonNum == button);
    }

    public bool GetMouseButton(int button)
    {
        if (mode == InputVCRMode.Record) recordedMouseButtons.Add(button);
        return Playing ? MouseButtonAt(playFrame, button) : Input.GetMouseButton(button);
    }

    public bool GetMouseButtonDown(int button)
    {
        if (mode == InputVCRMode.Record) recordedMouseButtons.Add(button);
        // Down during playback means pressed in this frame and not in the previous recorded frame;
        // Up below is the reverse.
        return Playing ? MouseButtonAt(playFrame, button) && !MouseButtonAt(playFrame - 1, button) : Input.GetMouseButtonDown(button);
    }

    public bool GetMouseButtonUp(int button)
    {
        if (mode == InputVCRMode.Record) recordedMouseButtons.Add(button);
        return Playing ? !MouseButtonAt(playFrame, button) && MouseButtonAt(playFrame - 1, button) : Input.GetMouseButtonUp(button);
    }

    bool KeyAt(int frame, KeyCode key)
    {
        string name = key.ToString();
        return Recorded(frame, KeyInput, i => i.keyCode == name);
    }

    public bool GetKey(KeyCode key)
    {
        if (mode == InputVCRMode.Record) recordedKeys.Add(key);
        return Playing ? KeyAt(playFrame, key) : Input.GetKey(key);
    }

    public bool GetKeyDown(KeyCode key)
    {
        if (mode == InputVCRMode.Record) recordedKeys.Add(key);
        return Playing ? KeyAt(playFrame, key) && !KeyAt(playFrame - 1, key) : Input.GetKeyDown(key);
    }

    public bool GetKeyUp(KeyCode key)
    {
        if (mode == InputVCRMode.Record) recordedKeys.Add(key);
        return Playing ? !KeyAt(playFrame, key) && KeyAt(playFrame - 1, key) : Input.GetKeyUp(key);
    }

    public float GetAxis(string axisName)
    {
        if (mode == InputVCRMode.Record) recordedAxes.Add(axisName);
        if (!Playing)
            return Input.GetAxis(axisName);
        pInputInfo info = Find(playFrame, AxisInput, i => i.inputName == axisName);
        // An axis missing from the frame plays back as 0.
        return info == null ? 0f : float.Parse(info.axisValue, CultureInfo.InvariantCulture);
    }

    bool ButtonAt(int frame, string buttonName)
    {
        return Recorded(frame, ButtonInput, i => i.inputName == buttonName);
    }

    public bool GetButton(string buttonName)
    {
        if (mode == InputVCRMode.Record) recordedButtons.Add(buttonName);
        return Playing ? ButtonAt(playFrame, buttonName) : Input.GetButton(buttonName);
    }

    public bool GetButtonDown(string buttonName)
    {
        if (mode == InputVCRMode.Record) recordedButtons.Add(buttonName);
        return Playing ? ButtonAt(playFrame, buttonName) && !ButtonAt(playFrame - 1, buttonName) : Input.GetButtonDown(buttonName);
    }
}
