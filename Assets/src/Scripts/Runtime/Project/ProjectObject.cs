/*
 * Empty ScriptableObject type that can be created as a Project asset from the asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Project", menuName = "ScriptableObjects/Project", order = 2)]
public class ProjectObject : ScriptableObject
{
}
