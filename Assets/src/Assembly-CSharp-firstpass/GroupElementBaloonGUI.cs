/*
 * Fills a balloon that lists the sub-elements of one group container, together with filter toggles
 * built from their filter ids. `CreateBaloon` builds the filter headings and toggles, then one
 * `GroupElementGUI` per subgroup. Each toggle gets this balloon through `gElGUI`, so it can call
 * `FilterElements` back. `OnDisable` destroys everything that was created and invokes the close
 * callback. In filtering, an element must match at least one checked filter in every group that
 * has a checked filter: OR within a group, AND across groups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class GroupElementBaloonGUI : MonoBehaviour {
    public GameObject lotElementPrefab;

    public GameObject filterTextPrefab;
    public GameObject filterTogglePrefab;

    public GameObject filtersObject;

    /// <summary>
    /// Invoked from `OnDisable`, so closing the balloon notifies the caller.
    /// </summary>
    Action onCLose;

    List<FilterGroup> curFilters;
    List<GroupElementGUI> elements;
    List<GameObject> filterObjs; //объекты для очистки

    MaterialSetterGUI.GroupElementContainer elContainer;

    public void CreateBaloon(GroupElementGUI geg, Action _onClose) {
        elContainer = geg.elContainer;
        onCLose = _onClose;

        //чистим предыдущие элементы
        filterTogglePrefab.transform.parent.localPosition = new Vector3(filterTogglePrefab.transform.parent.localPosition.x,
          0, filterTogglePrefab.transform.parent.localPosition.z);
        // Recreated on each build; the objects of the previous build were destroyed in
        // `OnDisable`.
        filterObjs = new List<GameObject>();

        // Collects each filter id used by any subgroup once, as input for `FiltersManager`.
        List<string> tms = new List<string>();

        foreach (var item in elContainer.subGroups) {
            StartCoroutine(item.LoadPreview());
            if (item.filters != null && item.filters.Count > 0) {
                for (int i = 0; i < item.filters.Count; i++) {
                    tms.AddIfNotContains(item.filters[i]);
                }
            }
        }

        // Turns the collected ids into filter groups; a null or empty result leaves the filter
        // area hidden.
        curFilters = FiltersManager.GetAllFiltersForLots(tms, null);

        if (curFilters != null && curFilters.Count > 0) {
            for (int i = 0; i < curFilters.Count; i++) {
                // Prefabs are cloned into their own parent, so the inactive prefab stays there as
                // the template.
                GameObject go = Instantiate(filterTextPrefab);
                go.transform.SetParent(filterTextPrefab.transform.parent, false);
                go.SetActive(true);
                go.GetComponent<Text>().text = curFilters[i].name;
                filterObjs.Add(go);
                for (int k = 0; k < curFilters[i].filters.Count; k++) {
                    GameObject goToggle = Instantiate(filterTogglePrefab);
                    goToggle.SetActive(true);
                    goToggle.transform.SetParent(filterTogglePrefab.transform.parent, false);
                    FilterToggleControl fc = goToggle.GetComponent<FilterToggleControl>();
                    if (fc != null) {
                        fc.SetMyFilter(curFilters[i].filters[k]);
                        fc.gElGUI = this;
                        fc.caption.text = curFilters[i].filters[k].name;
                        filterObjs.Add(goToggle);
                    }
                    else {
                        // A toggle without `FilterToggleControl` cannot report a filter, so it is
                        // destroyed and not tracked.
                        Destroy(goToggle);
                    }
                }
                filtersObject.SetActive(true);
            }
        }
        /////// фильтры

        //чистим предыдущие элементы
        lotElementPrefab.transform.parent.localPosition = new Vector3(lotElementPrefab.transform.parent.localPosition.x,
           0, lotElementPrefab.transform.parent.localPosition.z);
        elements = new List<GroupElementGUI>();
        for (int i = 0; i < elContainer.subGroups.Count; i++) {
            Element el = elContainer.subGroups[i];
            GameObject go = Instantiate(lotElementPrefab);
            go.SetActive(true);
            go.transform.SetParent(lotElementPrefab.transform.parent, false);
            // As with the toggles, a clone lacking the component is destroyed instead of listed.
            GroupElementGUI g = go.GetComponent<GroupElementGUI>();
            if (g != null) {
                g.SetElementSimple(el, geg.matG);
                elements.Add(g);
            }
            else {
                Destroy(go);
            }
        }
    }

    /// <summary>
    /// Needs a prior `CreateBaloon`, which creates the `elements` and `filterObjs` lists. Big
    /// tooltips are hidden before their tiles are destroyed.
    /// </summary>
    void OnDisable() {
        for (int i = 0; i < elements.Count; i++) {
            elements[i].HideBigTooltip();
            Destroy(elements[i].gameObject);
        }
        elements.Clear();

        for (int i = 0; i < filterObjs.Count; i++) {
            Destroy(filterObjs[i]);
        }
        filterObjs.Clear();
        filtersObject.SetActive(false);

        if (onCLose != null) {
            onCLose();
        }
    }

    /// <summary>
    /// Copies the toggle's check state to every filter with the same id. The `break` leaves only
    /// the inner loop, so a matching id in each group is updated before re-filtering.
    /// </summary>
    public void FilterElements(Filters.item _filter) {
        if (curFilters == null) return;
        for (int i = 0; i < curFilters.Count; i++) {
            for (int k = 0; k < curFilters[i].filters.Count; k++) {
                if (curFilters[i].filters[k].id == _filter.id) {
                    curFilters[i].filters[k].check = _filter.check;
                    break;
                }
            }
        }

        FilterElements(curFilters);
    }

    /// <summary>
    /// Shows every element first, then returns if nothing is checked, which leaves everything
    /// visible. Example: Color has red and blue checked, and Material has wood checked. An element
    /// with red and wood stays visible; one with only blue is hidden because it fails Material.
    /// Groups with no checked filter are skipped.
    /// </summary>
    void FilterElements(List<FilterGroup> filters) {
        if (curFilters == null) return;

        if (elements == null || elements.Count == 0 || filters == null || filters.Count == 0) return;

        for (int i = 0; i < elements.Count; i++) {
            elements[i].gameObject.SetActive(true);
        }
        bool hasBool = false;
        for (int i = 0; i < filters.Count; i++) {
            for (int k = 0; k < filters[i].filters.Count; k++) {
                if (filters[i].filters[k].check) {
                    hasBool = true;
                    break;
                }
            }
            if (hasBool) break;
        }
        if (!hasBool) return;
        for (int i = 0; i < elements.Count; i++) {
            for (int k = 0; k < filters.Count; k++) {
                if (filters[k].HasCheckedFilter) {
                    hasBool = false;
                    for (int f = 0; f < filters[k].filters.Count; f++) {
                        if (filters[k].filters[f].check && elements[i].el.filters.Contains(filters[k].filters[f].id)) {
                            hasBool = true;
                            break;
                        }
                    }
                    if (!hasBool) { //выключаем
                        break;
                    }
                }
            }
            if (!hasBool) { //выключаем
                elements[i].gameObject.SetActive(false);
            }
        }
    }
}
