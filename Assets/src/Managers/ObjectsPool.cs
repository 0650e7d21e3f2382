/*
 * Assigns integer IDs to GameObjects and keeps a reuse pool of IPoolable objects. Object3DManager
 * stores each ID in an ObjectIdContainer component and reads it back through a GameObject
 * extension method. ObjectsPool lazily builds one inactive parent transform and a dictionary of
 * stacks keyed by PoolableObjectsHelper, compared with PoolableObjectComparer. GetObject pops from
 * the helper's stack or has the helper assemble a new object, and ReturnObject pushes objects back
 * and parks them under the inactive parent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public static class Object3DManager {
    public static int AllocateID
    {
        get
        {
            // Pre-increment means the first ID handed out is 1, then 2, 3 and so on; the counter
            // is static and shared by all callers.
            return ++_allocateId;
        }
    }
    static int _allocateId = 0;
    public static void AllocateIDTOObject(GameObject go)
    {
        ObjectIdContainer container = go.AddComponent<ObjectIdContainer>();
        container.id = AllocateID;
    }
    public static void AllocateIDTOObject(GameObject go, int id)
    {
        ObjectIdContainer container = go.AddComponent<ObjectIdContainer>();
        container.id = id;
    }
    /// <summary>
    /// Returns -1 when the object has no ObjectIdContainer, a value below any ID produced by
    /// AllocateID.
    /// </summary>
    public static int GetGOID(this GameObject go) {
        ObjectIdContainer container = go.GetComponent<ObjectIdContainer>();
        if (container != null)
        {
            return container.id;
        }
        return -1;
    }
}

public class ObjectsPool
{
    static Transform parentForObjects = null;

    static Dictionary<PoolableObjectsHelper, Stack<IPoolable>> pool = null;

    /// <summary>
    /// Called first in every public method; the null check on parentForObjects makes the setup run
    /// only once.
    /// </summary>
    static void Init()
    {
        if (parentForObjects != null)
            return;
        parentForObjects = new GameObject("Objects Pool").transform;
        parentForObjects.gameObject.SetActive(false);
        pool = new Dictionary<PoolableObjectsHelper, Stack<IPoolable>>(new PoolableObjectComparer());
    }

    public static T GetObject<T>(PoolableObjectsHelper poolHelper)
        where T : IPoolable
    {
        Init();
        bool shouldAddNew;
        IPoolable poolable = null;
        if (pool.ContainsKey(poolHelper))
            shouldAddNew = !pool[poolHelper].TryPop(out poolable);
        else
            shouldAddNew = true;
        // A newly assembled object goes straight back to the caller; only objects popped from a
        // stack go through PrepareObjectFromPool.
        if (shouldAddNew)
        {
            poolable = poolHelper.AssemblyPoolableObject();
            return (T)poolable;
        }
        else
        {
            return (T)poolHelper.PrepareObjectFromPool(poolable);
        }
    }

    public static void ReturnObject(IPoolable poolable)
    {
        Init();
        var helper = poolable.Helper;
        if (!pool.ContainsKey(helper))
        {
            pool.Add(helper, new Stack<IPoolable>());
        }
        var stack = pool[helper];
        // Skips objects already in the stack so one object is not pushed twice; this check scans
        // the whole stack and returns before reparenting.
        if (stack.Contains(poolable))
            return; // this object allready in poll
        stack.Push(poolable);

        // Reparenting under the inactive pool root hides the object; worldPositionStays false
        // keeps its local transform values.
        poolable.thisTransform.SetParent(parentForObjects, false);
    }
}
