/*
 * Empty MonoBehaviour base shared by the furniture, group and hole size drawers.
 */
using TMPro;
using UnityEngine;

public class SizeDrawerCommon : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
