/// <summary>
/// Tells the pool how to match, build and reuse furniture for one lot on one floor. Helpers are
/// equal when their Lot.id strings match, and they hash to Lot.id parsed as an int. New objects
/// come from Floor.CreateFurniture; reused ones are given this helper's Floor and Id.
/// </summary>
public class FurniturePoolHelper : PoolableObjectsHelper
{
    public Lot Lot { get; private set; }
    public Floor Floor { get; private set; }
    public int Id { get; private set; }

    public FurniturePoolHelper(Lot lot, Floor floor, int id)
    {
        Lot = lot;
        Floor = floor;
        Id = id;
    }

    public override int CompareToInPool(PoolableObjectsHelper otherObj)
    {
        if (otherObj is FurniturePoolHelper asFurniturePoolHelper)
        {
            return asFurniturePoolHelper.Lot.id == Lot.id ? 0 : -1;
        }

        return -1;
    }

    public override int GetHashCodeForPool()
    {
        return int.Parse(Lot.id);
    }

    protected override IPoolable CreatePoolableObject()
    {
        return Floor.CreateFurniture(this);
    }

    public override IPoolable PrepareObjectFromPool(IPoolable poolable)
    {
        FurnitureControl fc = (FurnitureControl)poolable;
        fc.myFloor = Floor;
        fc.id = Id;
        return fc;
    }
}
