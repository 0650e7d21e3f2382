/*
 * Polls the load state of a floor's furniture, contours, light sources and rooms. It publishes the
 * outcome through static flags and an average progress value. The furniture checks overwrite
 * totalLoadFurnitureProgress as a side effect. The Wait coroutines repeat a check once per second
 * and set furnitureLoaded or roomsLoaded when it passes, but the 3D waits give up with their flag
 * unset once URGui.in3D is false. Awake publishes the instance as handler and points
 * FUtilities.confPath into the data folder.
 */
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;

public class ReadCreateManager : MonoBehaviour
{
    public static ReadCreateManager handler;
    
    static float coef;

    //2d,3d loading interface
    public static bool furnitureLoaded;
    public static bool roomsLoaded;
    public static float totalLoadFurnitureProgress;

    void Awake()
    {
        handler = this;
        SetupConfPath();
    }

    /// <summary>
    /// The project argument is not used; this only clears the undo/redo history.
    /// </summary>
    public static void Init(Project project)
    {
        UndoRedo.Clear();
    }

    void SetupConfPath()
    {
        FUtilities.confPath = Application.dataPath + "/Files/XML/"; //необходим для загрузки локальных файлов .conf
    }

    public static bool AllFurnituresLoaded(Floor floor)
    {
        if (floor == null)
            return true;

        // Progress is the mean LoadProgress over all furniture; for example, items at 1 and 0.5
        // give 0.75. It is computed before the contour and light checks, so it is updated even
        // when those return false early.
        totalLoadFurnitureProgress = 0;
        bool res = true;
        for (int i = 0; i < floor.furnitures.Count; i++)
        {
            if (!floor.furnitures[i].loaded)
                res = false;

            totalLoadFurnitureProgress += floor.furnitures[i].LoadProgress;
        }

        if (floor.furnitures.Count > 0)
            totalLoadFurnitureProgress /= floor.furnitures.Count;

        if (floor.contours != null)
            for (int i = 0; i < floor.contours.Count; i++)
                if (!floor.contours[i].loaded)
                    return false;

        if (floor.advcontours != null)
            for (int i = 0; i < floor.advcontours.Count; i++)
                if (!floor.advcontours[i].loaded)
                    return false;

        if (floor.lightSources != null)
            for (int i = 0; i < floor.lightSources.Count; i++)
                if (!floor.lightSources[i].loaded)
                    return false;

        return res;
    }

    public static bool AllImportantFurnitureLoaded(Flat flat)
    {
        if (flat == null || flat.floors == null)
            return true;

        // Stops at the first floor that is not loaded, so totalLoadFurnitureProgress then reflects
        // that floor, or the last floor when all of them pass.
        for (int i = 0; i < flat.floors.Count; i++)
            if (!AllImportantFurnitureLoaded(flat.floors[i]))
                return false;

        return true;
    }

    /// <summary>
    /// Furniture or a light source whose lot lacks the LimitTheWall modifier is skipped, but
    /// furniture with no lot still counts. The average covers only the counted items and stays 0
    /// when none are counted.
    /// </summary>
    public static bool AllImportantFurnitureLoaded(Floor floor)
    {
        if (floor == null)
            return true;

        totalLoadFurnitureProgress = 0;
        bool res = true;
        int importantFurnitureCount = 0;
        for (int i = 0; i < floor.furnitures.Count; i++)
        {
            if (floor.furnitures[i].lot != null && !floor
                    .furnitures[i].lot
                    .HasModifier("LimitTheWall"))
            {
                DevDebug.Log("Skip " + floor.furnitures[i].Caption);
                continue;
            }

            importantFurnitureCount++;
            if (!floor.furnitures[i].loaded)
                res = false;
            totalLoadFurnitureProgress += floor.furnitures[i].LoadProgress;
        }

        if (importantFurnitureCount > 0)
            totalLoadFurnitureProgress /= importantFurnitureCount;

        if (floor.lightSources != null)
            for (int i = 0; i < floor.lightSources.Count; i++)
            {
                // Ignore lightsources that will not load
                if (floor.lightSources[i].lot != null && !floor.lightSources[i].lot.HasModifier("LimitTheWall"))
                    continue;

                if (!floor.lightSources[i].loaded)
                    return false;
            }
        

        return res;
    }

    public static bool AllRoomsLoaded(Floor floor)
    {
        if (floor == null)
            return true;

        
        if (floor.rooms == null)
            return true;

        bool res = true;
        for (int i = 0; i < floor.rooms.Count; i++)
        {
            // Null and inactive rooms are ignored, and any active room without MaterialsSetuped
            // makes the floor count as not loaded.
            if (floor.rooms[i] == null || !floor.rooms[i].gameObject.activeSelf) //Слишком много игноров!
                continue;

            if (!floor.rooms[i].MaterialsSetuped && floor.rooms[i].gameObject.activeSelf)
                return false;
        }

        return res;
    }

    public static IEnumerator WaitForLoadedAllRooms2D(Floor floor)
    {
        // There is no timeout: this waits until every active room is set up.
        while (!AllRoomsLoaded(floor))
            yield return new WaitForSeconds(1f);

        roomsLoaded = true;
    }

    public static IEnumerator WaitForLoadedAllRooms(Floor floor)
    {
        while (!AllRoomsLoaded(floor))
        {
            yield return new WaitForSeconds(1f);

            // Checked after each wait, so leaving 3D ends the wait without setting roomsLoaded.
            if (!URGui.in3D)
                yield break;
        }
        roomsLoaded = true;
    }

    public static IEnumerator WaitForLoadedAllFurnitures(Floor floor)
    {
        float ts = Time.realtimeSinceStartup;
        while (!AllFurnituresLoaded(floor))
        {
            yield return new WaitForSeconds(1f);

            if (!URGui.in3D)
                yield break;

            // Uses real time since startup. After 1200 seconds the loop stops and furnitureLoaded
            // is set even if some items never loaded.
            if (Time.realtimeSinceStartup - ts > 1200) //20 minutes
                break;
        }

        furnitureLoaded = true;
    }
}
