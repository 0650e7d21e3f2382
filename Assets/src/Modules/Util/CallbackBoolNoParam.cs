/// <summary>
/// Condition of CommonHelper.RunInCoroutine: the loop runs while it returns true.
/// </summary>
public delegate bool CallbackBoolNoParam();
