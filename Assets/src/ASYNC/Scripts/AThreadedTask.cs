/// <summary>
/// Adds a typed Result that a subclass's Execute fills in.
/// </summary>
public abstract class AThreadedTask<T> : BaseTask
{
    public T Result { get; protected set; }
}
