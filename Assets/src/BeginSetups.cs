/*
 * Applies the inspector's target frame rate once, on Awake.
 */
using UnityEngine;

public class BeginSetups : MonoBehaviour
{
    public int targetFrameRate = 60;

    private void Awake()
    {
        Application.targetFrameRate = targetFrameRate;
    }
}
