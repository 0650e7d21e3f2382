using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using UnityEngine;

public class SDImporter : MonoBehaviour
{
    // config must be ininitialized on any rebuild
    private static VisioPlanConfig DI_conf;

    [SerializeField]
    private float toWorldKof = 10;

    [SerializeField]
    private string testData = @"{""walls"": [{""start"": {""x"": 0.3889536961693313, ""y"": 0.49999370297896295}, ""end"": {""x"": 0.05520633106919541, ""y"": 0.49999370297896295}, ""width"": 0.013801582767298853}, {""start"": {""x"": 0.7327385760093209, ""y"": 0.49873901363648127}, ""end"": {""x"": 0.4554522313208621, ""y"": 0.49873901363648127}, ""width"": 0.01631096145226228}, {""start"": {""x"": 0.37013335603210556, ""y"": 0.4178115510464107}, ""end"": {""x"": 0.31116295693546503, ""y"": 0.4178115510464107}, ""width"": 0.007528136054890283}, {""start"": {""x"": 0.26097538323619646, ""y"": 0.41718420637516984}, ""end"": {""x"": 0.1907127800572205, ""y"": 0.41718420637516984}, ""width"": 0.006273446712408569}, {""start"": {""x"": 0.4705085034306427, ""y"": 0.34754894786743473}, ""end"": {""x"": 0.3350020544426176, ""y"": 0.34754894786743473}, ""width"": 0.007528136054890283}, {""start"": {""x"": 0.19824091611211078, ""y"": 0.3092809229217425}, ""end"": {""x"": 0.05520633106919541, ""y"": 0.3092809229217425}, ""width"": 0.006273446712408569}, {""start"": {""x"": 0.7327385760093209, ""y"": 0.0903376326586834}, ""end"": {""x"": 0.05520633106919541, ""y"": 0.0903376326586834}, ""width"": 0.03262192290452456}, {""start"": {""x"": 0.46674443540319754, ""y"": 0.4153021723614473}, ""end"": {""x"": 0.46674443540319754, ""y"": 0.5068944943626124}, ""width"": 0.007528136054890283}, {""start"": {""x"": 0.32370985036028216, ""y"": 0.41404748301896555}, ""end"": {""x"": 0.32370985036028216, ""y"": 0.5068944943626124}, ""width"": 0.007528136054890283}, {""start"": {""x"": 0.1951041927559065, ""y"": 0.4115381043340021}, ""end"": {""x"": 0.1951041927559065, ""y"": 0.5068944943626124}, ""width"": 0.006273446712408569}, {""start"": {""x"": 0.1951041927559065, ""y"": 0.3061441995655382}, ""end"": {""x"": 0.1951041927559065, ""y"": 0.3588411519497702}, ""width"": 0.006273446712408569}, {""start"": {""x"": 0.7201916825845037, ""y"": 0.07653604989138454}, ""end"": {""x"": 0.7201916825845037, ""y"": 0.5068944943626124}, ""width"": 0.025093786849634276}, {""start"": {""x"": 0.06210712245284483, ""y"": 0.07653604989138454}, ""end"": {""x"": 0.06210712245284483, ""y"": 0.5068944943626124}, ""width"": 0.013801582767298853}, {""start"": {""x"": 0.4667443971131175, ""y"": 0.07528136054890283}, ""end"": {""x"": 0.4667443971131175, ""y"": 0.35131297760479985}, ""width"": 0.007528136054890283}, {""start"": {""x"": 0.2691308639623276, ""y"": 0.07528136054890283}, ""end"": {""x"": 0.2691308639623276, ""y"": 0.35131297760479985}, ""width"": 0.008782825397371997}], ""windows"": [{""pos"": {""x"": 0.5928407143226098, ""y"": 0.0903376326586834}, ""width"": 0.1292330026626587}, {""pos"": {""x"": 0.36762397734714214, ""y"": 0.0903376326586834}, ""width"": 0.12797830998897552}, {""pos"": {""x"": 0.1643643038651045, ""y"": 0.0903376326586834}, ""width"": 0.12797830998897552}], ""doors"": [{""pos"": {""x"": 0.4215756190738558, ""y"": 0.530733591869765}, ""width"": 0.06775322556495667}, {""pos"": {""x"": 0.28481448074334903, ""y"": 0.394599798210499}, ""width"": 0.050187572836875916}, {""pos"": {""x"": 0.21894329026305906, ""y"": 0.385816972813127}, ""width"": 0.05395164340734482}, {""pos"": {""x"": 0.3055168548942973, ""y"": 0.3218278163465596}, ""width"": 0.05897039920091629}, {""pos"": {""x"": 0.2314901836878762, ""y"": 0.3218278163465596}, ""width"": 0.05897039920091629}]}";

    void Awake()
    {
        // Number parsing and formatting on this thread use a dot decimal separator whatever the
        // device locale, so the decimal values in the plan data read the same everywhere.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US", false);
    }

    void OnGUI()
    {
        if (GUILayout.Button("Build test data", GUILayout.Height(45), GUILayout.Width(150)))
        {
            StartCoroutine(CreateFlatFromDataString(testData, null, Vector2.zero, 10f, true));
        }
    }
    void OnDrawGizmos() 
    { 
        if(DI_conf != null) DI_conf.DrawPlan(Vector3.zero); 
    }

    public static IEnumerator CreateFlatFromDataString(string data, Action<VisioPlanConfig> callback, Vector2 globalShift, float toWorldKof, bool forPlanRecognize = false)
    {
        var hash = JSON.JsonDecodeH(data);
        if (hash == null)
            yield break;

        var planConf = new VisioPlanConfig();
        // This is stored before any validation, so the gizmo draws even a plan that is rejected
        // further down. It is static, so the most recent call wins across all instances.
        DI_conf = planConf;
        // walls
        var arr = CUtility.TryGetArray(hash, "walls");
        if (arr == null || arr.Count <= 0)
        {
            Debug.Log("Data wrong, walls is emprty.");
            // Exits without calling the callback, as does the null hash above, so callers must not
            // wait on it for bad input.
            yield break;
        }
        planConf.walls = new List<VisioPlanConfig.Wall>();
        for (int i = 0; i < arr.Count; i++)
        {
            // Entries that are not objects are skipped without notice, so the list can be shorter
            // than the array.
            var wall = arr[i] as Hashtable;
            if (wall != null)
            {
                var w = new VisioPlanConfig.Wall();
                // Scale first, then flip y. For example, start (0.389, 0.5) with a factor of 10
                // becomes (3.89, -5.0) before the shift. Doors and windows flip y the same way, so
                // the three must stay in step.
                var v = CUtility.TryGetVector2(wall, "start", Vector2.zero) * toWorldKof; v.y *= -1;
                w.ps = v + globalShift;
                v = CUtility.TryGetVector2(wall, "end", Vector2.zero) * toWorldKof; v.y *= -1;
                w.pe = v + globalShift;
                // The default is written in input units, so after scaling it is 0.1 world units
                // whatever the factor. The door and window defaults work the same way and come out
                // at 0.8.
                w.width = CUtility.TryGetFloat(wall, "width", 0.1f / toWorldKof) * toWorldKof;
                w.shiftSign = 0.5f;
                w.addMaxShift = false;
                // The length must be set here, because the sort below orders walls by it.
                w.length = Vector2.Distance(w.ps, w.pe);
                planConf.walls.Add(w);
            }
        }
        // sort by length, the biggest in the begining
        planConf.walls.Sort((a, b) => { return b.length.CompareTo(a.length); });
        // doors
        arr = CUtility.TryGetArray(hash, "doors");
        if (arr != null && arr.Count > 0)
        {
            // When doors are missing or empty, this list is never assigned. The same goes for
            // windows.
            planConf.doors = new List<VisioPlanConfig.Door>();
            for (int i = 0; i < arr.Count; i++)
            {
                var door = arr[i] as Hashtable;
                if (door != null)
                {
                    var d = new VisioPlanConfig.Door();
                    var v = CUtility.TryGetVector2(door, "pos", Vector2.zero) * toWorldKof;
                    d.posx = v.x + globalShift.x;
                    d.posy = -v.y + globalShift.y;
                    d.width = CUtility.TryGetFloat(door, "width", 0.8f / toWorldKof) * toWorldKof;
                    d.height = 2.1f;
                    d.calculateMaxWidth = false;
                    d.openToPoint = true;
                    planConf.doors.Add(d);
                }
            }
        }
        // windows
        arr = CUtility.TryGetArray(hash, "windows");
        if (arr != null && arr.Count > 0)
        {
            planConf.windows = new List<VisioPlanConfig.Window>();
            for (int i = 0; i < arr.Count; i++)
            {
                var window = arr[i] as Hashtable;
                if (window != null)
                {
                    var win = new VisioPlanConfig.Window();
                    var v = CUtility.TryGetVector2(window, "pos", Vector2.zero) * toWorldKof;
                    win.posx = v.x + globalShift.x;
                    win.posy = - v.y + globalShift.y;
                    win.width = CUtility.TryGetFloat(window, "width", 0.8f / toWorldKof) * toWorldKof;
                    win.height = 1.4f;
                    planConf.windows.Add(win);
                }
            }
        }
        // improve walls
        planConf.buildWallsUnderDoors = true;
        yield return VisioReader.TryImprovePlan(planConf, forPlanRecognize);
        UnityEngine.Debug.LogFormat("Improve plan done!");

        // This runs only after the improvement step has resumed the coroutine, so the receiver
        // gets the improved plan.
        callback?.Invoke(planConf);
    }
}
