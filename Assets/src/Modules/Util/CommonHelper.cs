/*
 * Runs coroutines and callbacks through one hidden CommonHelper object that CheckHandler creates
 * on first use, so static callers need no scene object. Coroutines can be started directly,
 * chained one after another, run in parallel with a Counter to wait for all of them, or placed in
 * a shared queue that runs them one at a time. A second queue lets any thread hand actions to the
 * main loop under lockObject. RunCoroutineIE wraps a coroutine so its completion callback runs
 * after it finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class CommonHelper : MonoBehaviour
{
    public delegate bool ReturnBoolCallback();

    /// <summary>
    /// Static singleton; if its object is destroyed, Unity's null check makes the next CheckHandler
    /// call create a new one.
    /// </summary>
    private static CommonHelper handler;

    static private Queue<IEnumerator> queueCoroutins;
    static private Queue<System.Action> queueFunctions;

    /// <summary>
    /// Guards queueFunctions, which other threads fill while the main loop drains it.
    /// </summary>
    static private object lockObject = new object();

    static public void CheckHandler()
    {
        if (handler == null)
        {
            // AddComponent runs Awake at once on the new active object, so both queues exist
            // before handler is used.
            GameObject go = new GameObject("CommonHelper");
            handler = go.AddComponent<CommonHelper>();
        }
    }

    public static void RunCoroutine(IEnumerator coroutine, System.Action afterEndCoroutine = null)
    {
        RunCoroutine(coroutine, afterEndCoroutine, false);
    }

    /// <summary>
    /// Awaits by polling: each Task.Yield gives up the current turn until the completion callback
    /// sets end, and then afterEndCoroutine runs.
    /// </summary>
    public static async Task RunAndAwaitCoroutine(IEnumerator coroutine, System.Action afterEndCoroutine = null)
    {
        bool end = false;
        RunCoroutine(coroutine, () =>
        {
            end = true;
        });
        while (!end)
        {
            await Task.Yield();
        }
        if (null != afterEndCoroutine)
        {
            afterEndCoroutine();
        }
    }

    public static void RunInCoroutine(System.Object targetVal, CallbackOneParam bodyF, CallbackBoolNoParam conditionF)
    {
        RunCoroutine(RRIE(targetVal, bodyF, conditionF));
    }

    static public void RunCoroutines(System.Action afterEndCoroutine, params IEnumerator[] coroutine)
    {
        CheckHandler();
        handler.RunCoroutinesF(afterEndCoroutine, coroutine);
    }

    static public void WaitForFrame(System.Action afterEndCoroutine)
    {
        CheckHandler();
        RunCoroutine(handler.WaitForOneFrame(), afterEndCoroutine);
    }
    static public void WaitForMouseUp(System.Action afterEndCoroutine = null)
    {
        CheckHandler();
        RunCoroutine(handler.WaitForMouseButtonUp(), afterEndCoroutine);
    }

    private IEnumerator WaitForMouseButtonUp()
    {
        // Returns at once unless the left button is held and not being released this frame;
        // otherwise it waits frame by frame until the button is let go.
        if (InputVCR.handler.GetMouseButton(0) && !InputVCR.handler.GetMouseButtonUp(0))
        {
            while (InputVCR.handler.GetMouseButton(0))
            {
                yield return null;
            }
        }
    }

    static public void WaitForSeconds(float _seconds, System.Action afterEndCoroutine)
    {
        CheckHandler();
        RunCoroutine(handler.WaitForSeconds(_seconds), afterEndCoroutine);
    }
    public IEnumerator WaitForSeconds(float _seconds)
    {
        yield return new WaitForSeconds(_seconds);
    }
    public IEnumerator WaitForOneFrame()
    {
        yield return null;
    }

    static private IEnumerator RRIE(System.Object targetVal, CallbackOneParam bodyF, CallbackBoolNoParam conditionF)
    {
        // conditionF is checked before each step, so a false start runs bodyF zero times;
        // otherwise bodyF runs once per frame.
        while (conditionF())
        {
            bodyF(targetVal);
            yield return null;
        }
    }

    /// <summary>
    /// Counts down by frame time and stops early when breakFunc returns true. With _time 1 at 60
    /// frames per second, this lasts about 60 frames.
    /// </summary>
    public static IEnumerator WaitForTimeoutAndBreakIf(float _time, ReturnBoolCallback breakFunc)
    {
        float time = _time;
        while (time > 0f)
        {
            if (breakFunc())
            {
                break;
            }
            time -= Time.deltaTime;
            yield return null;
        }
    }
    //---------------------------------------------------------------
    public static void RunCoroutine(IEnumerator coroutine, System.Action afterEndCoroutine, bool inCommonQueue)
    {
        CheckHandler();
        handler.RunCoroutineF(coroutine, afterEndCoroutine, inCommonQueue);
    }

    public void RunCoroutineF(IEnumerator coroutine, System.Action afterEndCoroutine, bool inCommonQueue)
    {
        // A queued coroutine waits for every earlier queued one to finish; otherwise the coroutine
        // starts now, alongside anything else already running.
        if (inCommonQueue)
        {
            AddCoroutineToCommonQueue(RunCoroutineIE(coroutine, afterEndCoroutine));
        }
        else
        {
            StartCoroutine(RunCoroutineIE(coroutine, afterEndCoroutine));
        }
    }

    private IEnumerator RunCoroutineIE(IEnumerator coroutine, System.Action afterEndCoroutine)
    {
        // Yielding the started coroutine makes the callback wait until that coroutine has
        // finished.
        yield return StartCoroutine(coroutine);
        if (null != afterEndCoroutine)
        {
            afterEndCoroutine();
        }

    }
    //---------------------------------------------------------------
    /* Wait while coroutin1 will finish, then run coroutine2, 
    * after all coroutins finish, run function [afterEndCoroutine]
    */
    public void RunCoroutinesF(System.Action afterEndCoroutine, params IEnumerator[] coroutine)
    {
        StartCoroutine(RunCoroutinesIE(afterEndCoroutine, coroutine));
    }

    private IEnumerator RunCoroutinesIE(System.Action afterEndCoroutine, params IEnumerator[] coroutine)
    {
        // Runs each non-null coroutine to its end before starting the next; null entries are
        // skipped.
        for (int i = 0; i < coroutine.Length; i++)
        {
            if (coroutine[i] != null)
            {
                yield return StartCoroutine(coroutine[i]);
            }
        }
        if (null != afterEndCoroutine)
        {
            afterEndCoroutine();
        }
    }
    //----------------------------------
    public static void RunParralelCoroutines(System.Action afterEndCoroutine, params IEnumerator[] coroutine)
    {
        CheckHandler();
        handler.RunCoroutinesParralel(afterEndCoroutine, coroutine);
    }

    public void RunCoroutinesParralel(System.Action afterEndCoroutine, params IEnumerator[] coroutine)
    {
        StartCoroutine(RunCoroutinesParralelIE(afterEndCoroutine, coroutine));
    }

    private IEnumerator RunCoroutinesParralelIE(System.Action afterEndCoroutine, params IEnumerator[] coroutine)
    {
        // The counter starts at the array length and drops once for each finished or null entry,
        // so an empty array finishes at once.
        Counter counter = new Counter(coroutine.Length);
        for (int i = 0; i < coroutine.Length; i++)
        {
            if (coroutine[i] != null)
            {
                StartCoroutine(RunCoroutineIE(coroutine[i], () => { counter.Decrease(); }));
            }
            else
            {
                counter.Decrease();
            }
        }
        while (!counter.Check)
        {
            yield return null;
        }
        if (null != afterEndCoroutine)
        {
            afterEndCoroutine();
        }
    }
    // =======================================================
    public static void AddCoroutineToCommonQueue(IEnumerator F)
    {
        CheckHandler();
        // CheckHandler may create a GameObject, which Unity allows only on the main thread, and
        // this enqueue is not locked.
        queueCoroutins.Enqueue(F);
    }

    public static void AddThreadSafeFunction(System.Action F)
    {
        lock (lockObject)
        {
            // The queue is created here as well as in Awake, so actions added before the handler
            // exists are kept; Awake leaves a non-null queue alone.
            if (queueFunctions == null)
            {
                queueFunctions = new Queue<System.Action>();
            }
            queueFunctions.Enqueue(F);
        }
    }
    // =======================================================
    private void Awake()
    {
        queueCoroutins = new Queue<IEnumerator>();
        if (queueFunctions == null)
        {
            queueFunctions = new Queue<System.Action>();
        }

        // Starts the two endless loops that drain the queues for as long as this object lives.
        StartCoroutine("CommonQueueCaller");
        StartCoroutine("CommonFQueueCaller");
    }
    // =======================================================
    private void OnDestroy()
    {
        // Only the coroutine queue is cleared; pending thread-safe actions stay for a later
        // handler.
        if (queueCoroutins != null)
        {
            queueCoroutins.Clear();
        }
    }

    IEnumerator CommonQueueCaller()
    {
        while (true)
        {
            if (queueCoroutins.Count > 0)
            {
                // Waits for the dequeued coroutine to end before checking the queue again, so
                // queued coroutines run one at a time in order.
                yield return StartCoroutine(queueCoroutins.Dequeue());
            }
            else
            {
                yield return null;
            }
        }
    }

    IEnumerator CommonFQueueCaller()
    {
        while (true)
        {
            lock (lockObject)
            {
                // At most one action runs per frame, and it runs while the lock is held, so
                // threads adding actions wait until it returns. Exceptions are logged so the loop
                // keeps going.
                if (queueFunctions.Count > 0)
                {
                    var f = queueFunctions.Dequeue();
                    try
                    {
                        f();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            yield return null;
        }
    }

    // =======================================================
    public static void Swap<T>(ref T x, ref T y)
    {
        T tmp = x;
        x = y;
        y = tmp;
    }

    /// <summary>
    /// Swaps two list elements by index; an index out of range throws from the list indexer.
    /// </summary>
    public static void Swap<T>(List<T> list, int x1, int x2)
    {
        T s = list[x1];
        list[x1] = list[x2];
        list[x2] = s;
    }
    // =======================================================
    private static void GetRenderableBoundsRecurse(ref Bounds bounds, GameObject go)
    {
        // Adds the bounds of a MeshRenderer that has a mesh, or otherwise of a
        // SkinnedMeshRenderer, then repeats this for every child. The caller must give bounds a
        // starting value, because Encapsulate only grows it.
        MeshRenderer render = go.GetComponent<MeshRenderer>();
        MeshFilter meshFilter = go.GetComponent<MeshFilter>();
        if (render != null && meshFilter != null && meshFilter.sharedMesh != null)
        {
            bounds.Encapsulate(render.bounds);
        }
        else
        {
            SkinnedMeshRenderer skinnedRenderer = go.GetComponent<SkinnedMeshRenderer>();
            if (skinnedRenderer != null)
            {
                bounds.Encapsulate(skinnedRenderer.bounds);
            }
        }

        foreach (Transform t in go.transform)
        {
            GetRenderableBoundsRecurse(ref bounds, t.gameObject);
        }
    }
}
