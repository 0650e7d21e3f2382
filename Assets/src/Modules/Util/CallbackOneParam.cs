/// <summary>
/// Body of CommonHelper.RunInCoroutine: called each frame with the target value.
/// </summary>
public delegate void CallbackOneParam(System.Object value);
