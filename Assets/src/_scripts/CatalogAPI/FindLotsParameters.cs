/*
 * Plain data holder for lot search criteria, with no behavior; Category keeps one in
 * findLotsParameters.
 */
using System.Collections.Generic;

public class FindLotsParameters
{
    public string searchText;
    public List<string> brandIds;
    public List<string> categories;
    public List<string> preFiltersIds;
    public int[] replacementsIds;
    public string group;
    public string type;
    public string ownership;
    public string scope;
    public Dictionary<string, string> addFields;
    public string[] overrideAccessKeys;
}
