/*
 * Loads a saved flat project from a local file, or from a URL when no such file exists, and
 * rebuilds it as a fresh Project. Init deserializes the data and fetches the catalog lots the
 * project uses. It then adds a new floor filled from the first saved floor. On a download error it
 * only logs, leaving CurrentProject unset, and Build3D depends on CurrentProject.
 */
using Newtonsoft.Json.Linq;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class SimpleFlatBuilder
{
    public Project CurrentProject { get; private set; }
    public IEnumerator Init(string uri)
    {
        byte[] data = null;
        if (File.Exists(uri))
            data = File.ReadAllBytes(uri);
        else
        {
            UnityWebRequest www = UnityWebRequest.Get(uri);
            yield return www.SendWebRequest();
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError(www.error);
                yield break;
            }
            data = www.downloadHandler.data;
        }

        FSFlat conf = ProjectSaverStatic.DeserializeProject(data);
        yield return CatalogObjectStatic.GetLotsByIds(conf.UsedLots);

        CurrentProject = new Project();
        CurrentProject.Flat.AddFloor(new Floor());
        // Only floors[0] is read; any further saved floors are ignored.
        yield return CurrentProject.Flat2DBuilder.AddFsFloor2Floor(CurrentProject.Flat.currentFloor, conf.floors[0]);
    }
    public IEnumerator Build3D() { yield return CurrentProject.Flat3DBuilder.Build3D(); }
}
