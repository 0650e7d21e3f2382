/*
 * Holds Russian and English product names and all-rights-reserved texts in an asset created from
 * the editor menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BuildSettings", menuName = "ScriptableObjects/BuildSettings", order = 10)]
public class BuildSettingsSO : ScriptableObject
{
    public string productTelromexRUName;
    public string productTelromexENName;
    public string allRightsReservedRU;
    public string allRightsReservedEN;
}
