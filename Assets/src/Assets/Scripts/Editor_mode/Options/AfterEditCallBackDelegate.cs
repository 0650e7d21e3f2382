/// <summary>
/// Called by an option when its edit is done and changed something, with the undo command of the change (or null).
/// </summary>
public delegate void AfterEditCallBackDelegate(ICommand command);
