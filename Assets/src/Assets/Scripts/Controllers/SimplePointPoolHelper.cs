/// <summary>
/// All instances compare equal and hash to 0, so any pooled point is reused unchanged.
/// </summary>
public class SimplePointPoolHelper : PoolableObjectsHelper
{
    public override int CompareToInPool(PoolableObjectsHelper obj)
    {
        // Simple method, because we have only 1 point at start.
        return 0;
    }

    protected override IPoolable CreatePoolableObject()
    {
        return PlanManager.CreateEmprtyPoint();
    }

    public override int GetHashCodeForPool()
    {
        // Simple method, because we have only 1 point at start.
        return 0;
    }

    public override IPoolable PrepareObjectFromPool(IPoolable poolable)
    {
        return poolable;
    }
}
