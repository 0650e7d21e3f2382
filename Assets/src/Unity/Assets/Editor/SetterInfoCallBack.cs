/// <summary>
/// Receives the material setter info a referer is set up with.
/// </summary>
public delegate void SetterInfoCallBack(SetterInfo info);
