/// <summary>
/// Describes a pooled 2D furniture view and tells the pool how to match, create and reuse it. Two
/// helpers are equal when their LotId strings match, and the hash is LotId parsed as an int, so lot
/// ids must be decimal integer strings. A new view comes from ViewManager.Create2DView. A reused
/// view is reparented under the FurnitureControl with its local transform kept, redrawn with
/// Mirrored and Angle while dropping its current angle, and then the control refreshes its room and
/// rebuilds its collider.
/// </summary>
public class Furniture2DViewPoolHelper : PoolableObjectsHelper
{
    public FurnitureControl Pobj { get; }
    public FurnitureControl FurnitureControl { get; }
    public bool Mirrored { get; }
    public bool SVG { get; }
    public bool FlipMirrored { get; }
    public float Angle { get; }

    public string LotId { get; private set; }

    public Furniture2DViewPoolHelper(FurnitureControl fc, bool mirrored, bool isSvg, bool flipMirrored, float angle,
        string lotId)
    {
        FurnitureControl = fc;
        Mirrored = mirrored;
        SVG = isSvg;
        FlipMirrored = flipMirrored;
        Angle = angle;
        LotId = lotId;
    }

    public override int CompareToInPool(PoolableObjectsHelper otherObj)
    {
        if (otherObj is Furniture2DViewPoolHelper asFurniture2DViewPoolHelper)
        {
            return asFurniture2DViewPoolHelper.LotId == LotId ? 0 : -1;
        }

        return -1;
    }

    public override int GetHashCodeForPool()
    {
        return int.Parse(LotId);
    }

    public override IPoolable PrepareObjectFromPool(IPoolable poolable)
    {
        var fc = FurnitureControl;
        poolable.thisTransform.SetParent(fc.transform, false);
        var furnitureView = (Furniture2Dview)poolable;
        furnitureView.UpdateView(Mirrored, Angle, true);
        fc.UpdateMyRoom();
        fc.CreateCollider();
        return poolable;
    }

    protected override IPoolable CreatePoolableObject()
    {
        return ViewManager.Create2DView(this);
    }
}
