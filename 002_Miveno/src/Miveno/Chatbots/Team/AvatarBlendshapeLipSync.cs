using UnityEngine;

namespace Miveno.Chatbots.Team
{
    /// <summary>
    /// Audio-driven lip sync: opens/closes the mouth from the avatar's AudioSource loudness
    /// (RMS over 256 samples, smoothed). The viseme blendshapes are found by name on the mesh:
    ///
    ///   primary mouth-open viseme  = "aa" by default
    ///   secondary viseme for life  = "oh" by default (blended in by a sine so the open shape
    ///                                isn't always identical)
    ///
    /// The component disables itself if the mesh or the open viseme is missing, so it's safe to
    /// add to prefabs that might not carry the shapes.
    /// </summary>
    public class AvatarBlendshapeLipSync : MonoBehaviour
    {
        [Header("Mesh")]
        [Tooltip("Skinned mesh holding the viseme blendshapes. Auto-found in children if empty.")]
        [SerializeField] private SkinnedMeshRenderer faceRenderer;

        [Header("Visemes")]
        [Tooltip("Primary open-mouth viseme driven by loudness.")]
        [SerializeField] private string openViseme = "aa";
        [Tooltip("Secondary viseme blended in for shape variation (blank to disable).")]
        [SerializeField] private string variationViseme = "oh";
        [Range(0f, 1f)]
        [Tooltip("How much the mouth shape shifts toward the variation viseme while talking.")]
        [SerializeField] private float variationAmount = 0.35f;
        [Tooltip("Speed (Hz) of that shape variation.")]
        [SerializeField] private float variationSpeed = 3.5f;

        [Header("Response")]
        [Tooltip("Multiplies raw audio RMS (speech RMS is quiet, ~0.05-0.2).")]
        [SerializeField] private float amplitudeGain = 8f;
        [Tooltip("Max blendshape weight at full loudness (0-100). The viseme fully open (100) is a huge gape — a natural talking mouth peaks around 25-40.")]
        [SerializeField] private float maxWeight = 30f;
        /// <summary>
        /// Per-second rates in 0-1 mouth units; opening faster than closing keeps the mouth from
        /// lagging behind speech onsets.
        /// </summary>
        [SerializeField] private float openSpeed = 18f;   // how fast the mouth opens
        [SerializeField] private float closeSpeed = 12f;  // how fast it closes

        private AudioSource _source;
        private Mesh _mesh;
        /// <summary>
        /// Stays -1 when the open viseme is missing; LateUpdate then returns before doing anything.
        /// </summary>
        private int _openIdx = -1;
        private int _varIdx = -1;
        private float _open;
        /// <summary>
        /// 256 output samples per frame for the RMS.
        /// </summary>
        private readonly float[] _samples = new float[256];

        private void Awake()
        {
            if (faceRenderer == null)
                faceRenderer = GetComponentInChildren<SkinnedMeshRenderer>(true);
            if (faceRenderer == null || faceRenderer.sharedMesh == null)
            {
                Debug.LogWarning($"[AvatarBlendshapeLipSync] No SkinnedMeshRenderer with a mesh under {name}; disabled.");
                enabled = false;
                return;
            }
            _mesh = faceRenderer.sharedMesh;
            _openIdx = _mesh.GetBlendShapeIndex(openViseme);
            // A blank or missing variation viseme leaves the index at -1, so only the open viseme
            // is driven.
            _varIdx = string.IsNullOrEmpty(variationViseme) ? -1 : _mesh.GetBlendShapeIndex(variationViseme);
            if (_openIdx < 0)
            {
                Debug.LogWarning($"[AvatarBlendshapeLipSync] Open viseme '{openViseme}' not found on '{_mesh.name}'; disabled.");
                enabled = false;
            }
        }

        private float CurrentRms()
        {
            if (_source == null || !_source.isPlaying)
                return 0f;
            _source.GetOutputData(_samples, 0);
            float sum = 0f;
            for (int i = 0; i < _samples.Length; i++)
                sum += _samples[i] * _samples[i];
            // RMS of the latest output block. Example: a constant 0.1 signal gives 0.1, and with
            // gain 8 the mouth target is 0.8.
            return Mathf.Sqrt(sum / _samples.Length);
        }

        private void LateUpdate()
        {
            if (_openIdx < 0)
                return;
            // Looks the source up again every frame while it is absent, since it may be added
            // after Awake.
            if (_source == null)
                _source = GetComponent<AudioSource>();   // re-find if TTS added it later

            float rms = CurrentRms();
            float mouthOpen = Mathf.Clamp01(rms * amplitudeGain);
            // Picks the rate by direction. Example: at 60 fps, opening moves at most 18/60 = 0.3
            // per frame.
            float smooth = (mouthOpen > _open ? openSpeed : closeSpeed) * Time.deltaTime;
            _open = Mathf.MoveTowards(_open, mouthOpen, smooth);

            float variation = 0f;
            if (_varIdx >= 0 && variationAmount > 0f)
                variation = variationAmount * 0.5f * (1f + Mathf.Sin(Time.time * variationSpeed * 2f * Mathf.PI));

            float weight = _open * maxWeight;
            // Splits one weight between the two visemes, so their total stays weight. Example: 30
            // with variation 0.35 gives 19.5 and 10.5.
            faceRenderer.SetBlendShapeWeight(_openIdx, weight * (1f - variation));
            if (_varIdx >= 0)
                faceRenderer.SetBlendShapeWeight(_varIdx, weight * variation);
        }
    }
}
