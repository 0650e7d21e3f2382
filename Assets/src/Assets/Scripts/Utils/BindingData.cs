/*
 * Keeps a named public property or field of one object in step with one on another object, in one
 * direction or both, using reflection. The constructor resolves both members and registers itself
 * with BindingDataStatic, whose per-frame loop calls UpdateValueIfNeed. Dispose unregisters it.
 * When source and target types differ, values pass through transformer delegates. The base class
 * returns false from IsValid, so the registry rejects any binding that does not override it.
 */
using System;
using System.Reflection;

public class BindingData<T1,T2> :BindingDataBase, IDisposable
{
    private readonly PropertyInfo propertySource;
    private readonly PropertyInfo propertyTarget;

    private readonly FieldInfo fieldSource;
    private readonly FieldInfo fieldTarget;

    private readonly object objectSource;
    private readonly object objectTarget;

    /// <summary>
    /// Required when T1 and T2 differ: the forward one always, the backward one only for
    /// Direction.Both. With equal types they may be null, and values are copied unchanged.
    /// </summary>
    private readonly Func<T1,T2> transformerForward;
    private readonly Func<T2,T1> transformerBackward;

    public enum Direction {Forward, Both}

    private readonly Direction direction;

    /// <summary>
    /// The last values seen on each side. Both start null, so the first update copies any non-null
    /// source value to the target.
    /// </summary>
    private object prevValueSource;
    private object prevValueTarget;

    /// <summary>
    /// Names are resolved with Type.GetProperty and Type.GetField, which find public members only.
    /// An unresolved name leaves IsValid false, and AddBinding then refuses to register the
    /// binding.
    /// </summary>
    public BindingData(object objSource, string propOrFieldNameSource, object objTarget, string propOrFieldNameTarget, Direction dir = Direction.Forward, Func<T1,T2> _transformerForward = null, Func<T2,T1> _transformerBackward = null)
    {   
        if(typeof(T1) != typeof(T2))
        {
            if(_transformerForward == null) {
                throw new ArgumentException("The _transformerForward parameter cannot be null in cases of different target and source types.");
            }
            if(dir == Direction.Both && _transformerBackward == null) {
                throw new ArgumentException("The _transformerBackward parameter cannot be null in cases of different target and source types.");
            }
        }

        propertySource = objSource.GetType().GetProperty(propOrFieldNameSource);
        fieldSource    = objSource.GetType().GetField(propOrFieldNameSource);

        propertyTarget = objTarget.GetType().GetProperty(propOrFieldNameTarget);
        fieldTarget    = objTarget.GetType().GetField(propOrFieldNameTarget);

        objectSource = objSource;
        objectTarget = objTarget;

        transformerForward  = _transformerForward;
        transformerBackward = _transformerBackward;

        direction = dir;

        BindingDataStatic.AddBinding(this);
    }


    /// <summary>
    /// Removing the binding from the registry stops polling; nothing else is released.
    /// </summary>
    public void Dispose()
    {
        BindingDataStatic.RemoveBinding(this);

        GC.SuppressFinalize(this);
    }


    public override bool IsValid 
    {
        get
        {
            return  (propertySource != null || fieldSource != null) &&
                    (propertyTarget != null || fieldTarget != null) &&
                    objectSource != null &&
                    objectTarget != null;
        }
    }

    /// <summary>
    /// Source changes win: if both sides changed since the last tick, the source value overwrites
    /// the target. After each write the written side is re-read into its previous value, so the
    /// write is not echoed back on the next tick. Comparison uses object.Equals, so boxed values
    /// compare by value, and a source reading 5 twice in a row does nothing.
    /// </summary>
    public override void UpdateValueIfNeed()
    {
        object newSource = GetValueSource();

        if(!object.Equals(newSource, prevValueSource))
        {
            prevValueSource = newSource;
            SetValueTarget(newSource);

            if(direction == Direction.Both) {
                prevValueTarget = GetValueTarget();
            }
        }
        else if(direction == Direction.Both)
        {
            object newTarget = GetValueTarget();

            if(!object.Equals(newTarget, prevValueTarget))
            {
                prevValueTarget = newTarget;
                SetValueSource(newTarget);

                prevValueSource = GetValueSource();
            }
        }
    }
    
    private object GetValueSource()
    {
        if(objectSource == null) {
            return null;
        }

        if(propertySource != null) {
            return propertySource.GetValue(objectSource);
        }

        if(fieldSource != null) {
            return fieldSource.GetValue(objectSource);
        }

        return null;
    }

    private object GetValueTarget()
    {
        if(objectTarget == null) {
            return null;
        }

        if(propertyTarget != null) {
            return propertyTarget.GetValue(objectTarget);
        }

        if(fieldTarget != null) {
            return fieldTarget.GetValue(objectTarget);
        }

        return null;
    }

    /// <summary>
    /// The forward transformer receives the raw source value cast to T1. The result is then written
    /// to the property and the field, whichever were found.
    /// </summary>
    private void SetValueTarget(object val)
    {
        if(objectTarget == null) {
            return;
        }

        if(transformerForward != null) {
            val = transformerForward((T1)val);
        }

        if(propertyTarget != null) {
            propertyTarget.SetValue(objectTarget, val);
        }

        if(fieldTarget != null) {
            fieldTarget.SetValue(objectTarget, val);
        }
    }

    private void SetValueSource(object val)
    {
        if(objectSource == null) {
            return;
        }

        if(transformerBackward != null) {
            val = transformerBackward((T2)val);
        }

        if(propertySource != null) {
            propertySource.SetValue(objectSource, val);
        }

        if(fieldSource != null) {
            fieldSource.SetValue(objectSource, val);
        }
    }
}

public class BindingDataBase
{
    public virtual bool IsValid {
        get {
            return false;
        }
    }

    public virtual void UpdateValueIfNeed()
    {
    }
}
