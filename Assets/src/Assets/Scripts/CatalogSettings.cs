/*
 * Asset holding icon textures for the user library, favourite and recent categories, created from
 * the editor's asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CatalogSettings", menuName = "ScriptableObjects/CatalogSettings", order = 10)]
public class CatalogSettings : ScriptableObject
{
	public Texture2D iconUserLibrary;
	public Texture2D iconFavoriteCategory;
	public Texture2D iconRecentCategory;
}
