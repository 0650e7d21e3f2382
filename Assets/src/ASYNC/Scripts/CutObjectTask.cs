/*
 * Subtracts cut from target through SubtractMySelfOnly and stores the resulting CSG in Result.
 */
using UnityEngine;

public class CutObjectTask : AThreadedTask<OLDE.CSG>
{
    public  OLDE.CSG target;
    public  OLDE.CSG cut;

    public override void Execute()
    {
        Status = TaskStatus.Running;

        Result = target.SubtractMySelfOnly(cut);

        Status = TaskStatus.Done;
    }
}
