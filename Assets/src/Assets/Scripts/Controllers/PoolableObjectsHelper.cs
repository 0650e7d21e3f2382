/*
 * Defines the contract every pool helper fills in, plus an equality comparer. Collections that use
 * the comparer treat two helpers as equal when CompareToInPool returns 0 and hash them with
 * GetHashCodeForPool.
 */
using System.Collections.Generic;

public class PoolableObjectComparer : IEqualityComparer<PoolableObjectsHelper>
{
    public bool Equals(PoolableObjectsHelper x, PoolableObjectsHelper y)
    {
        // Any nonzero result, such as the -1 helpers return for a different type, means the two
        // are not equal.
        return x.CompareToInPool(y) == 0;
    }

    public int GetHashCode(PoolableObjectsHelper obj)
    {
        return obj.GetHashCodeForPool();
    }
}

public abstract class PoolableObjectsHelper
{
    /// <summary>
    /// Builds a new object through the subclass factory and stores this helper in its Helper
    /// property, so the object can be traced back to the helper that describes it.
    /// </summary>
    public IPoolable AssemblyPoolableObject()
    {
        var pobj = CreatePoolableObject();
        LinkPoolableObjWithItsHelper(pobj);

        return pobj;
    }

    protected virtual void LinkPoolableObjWithItsHelper(IPoolable poolable)
    {
        poolable.Helper = this;
    }

    public abstract int CompareToInPool(PoolableObjectsHelper obj);

    protected abstract IPoolable CreatePoolableObject();

    public abstract int GetHashCodeForPool();

    public abstract IPoolable PrepareObjectFromPool(IPoolable poolable);
}
