/*
 * Cleans target after a boolean operation with GUtilities, welds it with MeshCreator.Weld and
 * stores it as Result.
 */
using UnityEngine;

public class BooleanClearTask : AThreadedTask<MeshContainer>
{
    public  MeshContainer target;

    public override void Execute()
    {
        Status = TaskStatus.Running;
        MeshContainer _target = target;
        GUtilities.ClearMeshAfterBool(ref _target);
        MeshCreator.Weld(ref _target, 0.001f, 180);

        Result = _target;

        Status = TaskStatus.Done;
    }
}
