/*
 * An empty ScriptableObject asset type that Config references.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "DevelopmentSettings ", menuName = "Miveno/Settings/DevelopmentSettings ", order = 1)]
public class DevelopmentSettings : ScriptableObject
{
}
