/*
 * Reports whether the user pressed a key or touched the screen in the last three seconds while the
 * app had focus. Init adds one instance on a new GameObject, for standalone clients only.
 */
using UnityEngine;

public class UserActivityManager : MonoBehaviour
{
    private static UserActivityManager handler;

    private static float timeLastUserActivity;
    public static bool UserActivity => Time.realtimeSinceStartup - timeLastUserActivity < 3f; //3 sec

    public static void Init()
    {
        if (UGlobalParameters.TypeOfRun != TypeWork.StandaloneClient)
            return;

        if (handler != null)
            return;

        handler = new GameObject("UserActivityManager").AddComponent<UserActivityManager>();
    }

    private void Update()
    {
        if (Input.anyKey || Input.touchCount > 0)
        {
            if(Application.isFocused)
                timeLastUserActivity = Time.realtimeSinceStartup;
        }
    }
}
