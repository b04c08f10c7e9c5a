using uLipSync;
using UnityEngine;

namespace Miveno.Chatbots.Team
{
    /// <summary>
    /// Runtime lip-sync wiring for spawned avatars: finds the avatar's SkinnedMeshRenderer, points the
    /// uLipSyncBlendShape at it, seeds the viseme → blendshape mapping (only when the list is empty) and
    /// hooks the lip-sync updates to the blendshape driver. Disables itself when no mesh is found.
    /// </summary>
    [RequireComponent(typeof(uLipSync.uLipSync))]
    [RequireComponent(typeof(uLipSyncBlendShape))]
    public class ULipSyncAutoBinder : MonoBehaviour
    {
        [Tooltip("Caps mouth open (uLipSyncBlendShape.maxBlendShapeValue, 0-100). On this mesh the jaw+teeth are baked into each vowel viseme, so keep it low: ~20 shows clear lip shapes with minimal teeth; 35+ gapes and bares the teeth.")]
        [SerializeField] private float maxOpen = 22f;

        // Viseme to drive, blendshape name, and the per-viseme maxWeight multiplier.
        private static readonly (string viseme, string shape, float weight)[] VisemeMap =
        {
            ("A", "aa",    0.5f),
            ("I", "ih",    1.0f),
            ("U", "ou",    0.8f),
            ("E", "E",     1.0f),
            ("O", "oh",    0.8f),
        };

        private void Start()
        {
            var lipSync = GetComponent<uLipSync.uLipSync>();
            var blend   = GetComponent<uLipSyncBlendShape>();

            var smr = GetComponentInChildren<SkinnedMeshRenderer>(true);
            // A renderer without a mesh cannot be driven, so both cases disable the binder.
            if (smr == null || smr.sharedMesh == null)
            {
                Debug.LogWarning($"[ULipSyncAutoBinder] No SkinnedMeshRenderer/mesh under {name}; lip-sync disabled.");
                enabled = false;
                return;
            }

            blend.skinnedMeshRenderer = smr;
            blend.maxBlendShapeValue  = maxOpen;

            // Only seed the blendshape list once — never mutate a persisted asset's list on a re-bind.
            if (blend.blendShapes.Count == 0)
            {
                foreach (var (viseme, shape, weight) in VisemeMap)
                {
                    var info = blend.AddBlendShape(viseme, shape);
                    // AddBlendShape may return null, in which case that viseme keeps no weight.
                    if (info != null) info.maxWeight = weight;
                }
            }

            // Don't stack the listener on re-bind (idempotent: remove-then-add).
            lipSync.onLipSyncUpdate.RemoveListener(blend.OnLipSyncUpdate);
            lipSync.onLipSyncUpdate.AddListener(blend.OnLipSyncUpdate);

            // Binding still completes without a profile, so adding one later makes it work without
            // re-binding.
            if (lipSync.profile == null)
                Debug.LogWarning($"[ULipSyncAutoBinder] uLipSync on {name} has no Profile assigned; visemes won't be detected.");
        }
    }
}
