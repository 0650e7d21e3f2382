/*
 * Runs an endless random exercise on a project until any key is pressed. It first fetches three
 * catalog lots by id, then repeatedly either adds one of them at a random on-screen floor point,
 * registering the addition for undo, or undoes one step. Coroutine-based calls are bridged into
 * async Tasks by polling a flag that their completion callback sets, yielding until it flips.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class ProjectStressTest
{
    Project _project;
    CatalogObject _catalogObject;

    List<Lot> testLots;

    public ProjectStressTest(Project project, CatalogObject catalogObject)
    {
        _project = project;
        _catalogObject = catalogObject;
        // The task is started without being awaited, so the constructor returns as soon as the
        // test hits its first await.
        StartTest();
    }

    async Task StartTest()
    {
        UITHintManager.ShowHint("Start project stress test");
        await GetTestLots();
        UITHintManager.ShowHint($"Found {testLots?.Count} test lots");

        var stop = false;
        while (!stop)
        {
            switch (Random.Range(0, 2))
            {
                case 0:
                    await AddFurniture();
                    break;
                case 1:
                    await DoUndoOrRedo();
                    break;
            }
            // Pauses between 0.1 and 0.999 seconds. The key press is only checked during this
            // pause, so a key pressed while an action runs is not seen.
            var waitUntil = Time.realtimeSinceStartup + Random.Range(100, 1000) / 1000f;
            while (!stop && Time.realtimeSinceStartup < waitUntil)
            {
                stop = Input.anyKeyDown;
                await Task.Yield();
            }
        }
        UITHintManager.ShowHint("Project stress test stopped");
    }

    /// <summary>
    /// Finishes once the coroutine's completion callback runs. testLots stays null if the lookup
    /// never delivers a result.
    /// </summary>
    async Task GetTestLots()
    {
        var end = false;

        CommonHelper.RunCoroutine(_catalogObject.FindLotsByIds(new List<string> { "1280203", "1215178", "1277175" }, slr =>
        {
            testLots = slr.lots;
        },
        null, true), () =>
        {
            end = true;
        });

        while (!end)
        {
            await Task.Yield();
        }
    }

    async Task AddFurniture()
    {
        var furniture = _project.Flat.currentFloor.AddFurniture(testLots?[Random.Range(0, testLots.Count)], true, true, false);
        await Task.Yield();

        furniture.MoveToPosition(GetRundomInScreenPosition());
        await Task.Yield();

        UndoRedo.InsertIntoUndoRedo(new URAddPOPObj(furniture, true));
        await Task.Yield();
    }

    /// <summary>
    /// Casts a ray through a random pixel against the "MainPlane" layer and flattens the hit to y =
    /// 0. A miss returns the origin.
    /// </summary>
    Vector3 GetRundomInScreenPosition()
    {
        var ray = Camera.main.ScreenPointToRay(new Vector3(UnityEngine.Random.Range(0, Screen.width), UnityEngine.Random.Range(0, Screen.height), 0));
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("MainPlane") })))
        {
            return new Vector3(hit.point.x, 0, hit.point.z);
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Always undoes exactly one step and waits for the undo coroutine to report completion.
    /// </summary>
    async Task DoUndoOrRedo()
    {
        UITHintManager.ShowHint("Do UNDO");
        var end = false;

        CommonHelper.RunCoroutine(UndoRedo.Undo(1), () =>
        {
            end = true;
        });

        while (!end)
        {
            await Task.Yield();
        }
    }
}
