// Stand-in of Unity's AnimationClip: an asset with a name and a length.
namespace UnityEngine
{
    public partial class AnimationClip : Object
    {
        public float length;
    }
}
