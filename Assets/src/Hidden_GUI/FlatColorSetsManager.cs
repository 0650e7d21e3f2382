using System.Collections.Generic;
using UnityEngine;

// The plan color schemes window: the default scheme and the user's saved ones ("customColorSets"),
// one SchemeColorController each.
public class FlatColorSetsManager : MonoBehaviour
{
    public SchemeColorController schemePrefab;

    private List<SchemeColorController> schemes = new List<SchemeColorController>();

    /// <summary>
    /// Rebuilds the list from scratch. Old rows are destroyed and currentScheme is cleared first,
    /// so a scheme from the previous opening is never left selected. The default set comes first,
    /// then the saved ones in stored order. Without a prefab or an open flat the list stays empty.
    /// </summary>
    public void Show()
    {
        for (int i = 0; i < schemes.Count; i++)
        {
            if (schemes[i] != null)
                Destroy(schemes[i].gameObject);
        }
        schemes = new List<SchemeColorController>();
        SchemeColorController.currentScheme = null;
        if (schemePrefab == null || ProjectsManager.CurrentFlat == null)
            return;

        List<PlanColorSet> sets = new List<PlanColorSet>();
        if (CustomPlanColors.handler != null && CustomPlanColors.handler.defPlanColors != null)
            sets.Add(CustomPlanColors.handler.defPlanColors);
        PlanColorSets saved = ProfileManager.GetSettingByNameXML("customColorSets", typeof(PlanColorSets)) as PlanColorSets;
        if (saved != null && saved.sets != null)
            sets.AddRange(saved.sets);

        for (int i = 0; i < sets.Count; i++)
        {
            SchemeColorController scheme = Instantiate(schemePrefab, schemePrefab.transform.parent);
            scheme.gameObject.SetActive(true);
            scheme.CreateScheme(sets[i]);
            schemes.Add(scheme);
        }
    }
}
