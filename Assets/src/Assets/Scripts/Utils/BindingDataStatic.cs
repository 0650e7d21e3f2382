/*
 * Keeps the list of live bindings and runs one coroutine that calls UpdateValueIfNeed on each
 * binding once per frame. AddBinding starts the coroutine, which stops itself when the list
 * becomes empty, and the next AddBinding starts it again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class BindingDataStatic
{
    static List<BindingDataBase> bindings;
    static bool bindingRunning = false;

    /// <summary>
    /// Clearing the flag lets the next AddBinding start a fresh loop.
    /// </summary>
    public static void Reset()
    {
        if(bindings != null) {
            bindings.Clear();
        }

        bindingRunning = false;
    }

    public static void AddBinding(BindingDataBase bind)
    {
        if(bind == null || !bind.IsValid) {
            return;
        }

        if(bindings == null) {
            bindings = new List<BindingDataBase>();
        }
            
        bindings.Add(bind);

        CommonHelper.RunCoroutine(Bind());
    }

    public static void RemoveBinding(BindingDataBase bind)
    {
        if(bind == null) {
            return;
        }

        if(bindings == null) {
            return;
        }

        bindings.Remove(bind);
    }

    /// <summary>
    /// The bindingRunning flag keeps a repeated AddBinding from starting a parallel loop. Null or
    /// invalid entries are removed in place, and i is stepped back so the following entry is not
    /// skipped.
    /// </summary>
    static IEnumerator Bind()
    {
        if(bindingRunning) {
            yield break;
        }

        bindingRunning = true;

        while(bindingRunning)
        {
            if(bindings.Count <= 0) {
                break;
            }

            for(int i = 0; i < bindings.Count; i++)
            {
                BindingDataBase binding = bindings[i];
                
                if(binding == null || !binding.IsValid) 
                {
                    bindings.RemoveAt(i);
                    i--;
                    continue;
                }

                binding.UpdateValueIfNeed();
            }

            yield return null;
        } 

        bindingRunning = false;
    }

}
