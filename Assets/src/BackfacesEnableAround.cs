/*
 * Every quarter second, finds colliders within a radius of this object. For each renderer whose
 * material has a _Cull float, it forces that value and remembers the original. Renderers that
 * leave the sphere get their original back and are forgotten. Disabling the component restores the
 * renderers from the last check and clears both collections.
 */
using System.Collections.Generic;
using UnityEngine;

public class BackfacesEnableAround : MonoBehaviour
{
    private float checkIntervalSeconds = 0.25f;
    private float radius = 1;
    private string shaderProperty = "_Cull";
    private float nextCheckTime;
    /// <summary>
    /// Never assigned, so it keeps the enum default, CullMode.Off, which is the value every
    /// renderer in range receives.
    /// </summary>
    private UnityEngine.Rendering.CullMode propertyValue;

    private Dictionary<Renderer, float> originalCullModes = new Dictionary<Renderer, float>();
    private HashSet<Renderer> globalCurrentRenderers = new HashSet<Renderer>();

    /// <summary>
    /// Matches whole object names only, so a collider named exactly ceil is skipped.
    /// </summary>
    private static List<string> _ignoredObjs = new List<string> {"ceil"};

    void Update()
    {
        if (Time.time >= nextCheckTime)
        {
            CullOffEnable();
            nextCheckTime = Time.time + checkIntervalSeconds;
        }
    }

    private void CullOffEnable()
    {
        HashSet<Renderer> currentRenderers = new HashSet<Renderer>();

        foreach (Collider collider in Physics.OverlapSphere(transform.position, radius))
        {
            if (_ignoredObjs.Contains(collider.gameObject.name))
            {
                continue;
            }

            Renderer renderer = collider.GetComponent<Renderer>();

            if(renderer != null && renderer.material != null && renderer.material.HasFloat("_Cull"))
            {
                currentRenderers.Add(renderer);
                
                // The value is stored only on first entry, so later checks never overwrite the
                // original with the forced value.
                if (!originalCullModes.ContainsKey(renderer))
                {
                    originalCullModes.Add(renderer, renderer.material.GetFloat("_Cull"));
                }
                renderer.material.SetFloat("_Cull", (float) propertyValue);
            }
        }

        // Restore the original shader values for renderers no longer in range
        globalCurrentRenderers = currentRenderers;

        // The keys are copied because removing entries while enumerating the dictionary itself
        // would throw.
        List<Renderer> rendererKeys = new List<Renderer>(originalCullModes.Keys);
        
        foreach (Renderer renderer in rendererKeys)
        {
            if (!currentRenderers.Contains(renderer))
            {
                if (renderer != null)
                {
                    renderer.material.SetFloat("_Cull", originalCullModes[renderer]);
                }
                originalCullModes.Remove(renderer);
            }
        }
    }
    
    void OnDisable()
    {
        // Only renderers from the last check are restored; each still has an entry in
        // originalCullModes because that check kept it.
        foreach (Renderer renderer in globalCurrentRenderers)
        {
            if (renderer != null)
            {
                renderer.material.SetFloat("_Cull", originalCullModes[renderer]);
            }
        }
        
        originalCullModes.Clear();
        globalCurrentRenderers.Clear();
    }
}
