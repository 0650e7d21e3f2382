// Stand-in for the InputVCR community script's mode enum: whether input passes through live, is recorded, or played back.
public enum InputVCRMode
{
    Passthru,
    Record,
    Playback,
    Pause
}
