/*
 * A ScriptableObject mapping animation ids to clips; TryGetAnimationByID returns false and a null
 * clip when an id has no entry.
 */
using AYellowpaper.SerializedCollections;
using UnityEngine;

[CreateAssetMenu(fileName = "AnimationLibrary", menuName = "Miveno/Animation/AnimationLibrary", order = 1)]
public class AnimationLibrary : ScriptableObject
{
    public SerializedDictionary<EAnimationID, AnimationClip> AnimationLookup;
    public bool TryGetAnimationByID(EAnimationID ID, out AnimationClip clip)
    {
        if (AnimationLookup.ContainsKey(ID))
        {
            clip = AnimationLookup[ID];
            return true;
        }
        clip = null;
        return false;
    }
}
