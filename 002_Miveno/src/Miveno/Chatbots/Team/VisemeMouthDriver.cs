using UnityEngine;

namespace Miveno.Chatbots.Team
{
    /// <summary>
    /// Makes the avatar's mouth move while its dialogue audio plays. Reads the RMS
    /// loudness of the AUDIBLE voice from the AudioSource on this object and opens
    /// the mouth by that much using only ONE viseme per instant — it cycles through a
    /// small set of viseme blendshapes at run-time, so no more than one mouth shape is
    /// ever active (never combined poses). It uses no timed phoneme data, so it works
    /// with any voice clip.
    /// </summary>
    public class VisemeMouthDriver : MonoBehaviour
    {
        [Header("Mesh")]
        [Tooltip("Face mesh with the viseme blendshapes. Auto-found in children if empty.")]
        [SerializeField] private SkinnedMeshRenderer faceRenderer;

        [Header("Visemes (only ONE is active at a time)")]
        [Tooltip("Blendshape names cycled through while speaking. Keep to mouth shapes; drop 'aa' if the open jaw shows too much teeth.")]
        [SerializeField] private string[] visemes = { "aa", "E", "ih", "oh", "ou" };

        [Header("Motion")]
        [Tooltip("Weight of the active viseme at full loudness. This glTFast-imported mesh uses a 0-1 blendshape range (1 = full viseme); values above ~1 over-morph into a huge gape. Lower = smaller mouth / fewer teeth.")]
        [Range(0f, 1f)]
        [SerializeField] private float maxWeight = 0.9f;
        [Tooltip("Seconds a viseme is held before switching to the next (smaller = faster mouth).")]
        [SerializeField] private float switchInterval = 0.09f;
        [Tooltip("Multiplies raw audio RMS (speech RMS is quiet ~0.05-0.2); higher = mouth reaches full open more easily.")]
        [SerializeField] private float amplitudeGain = 15f;
        [Tooltip("Below this loudness the mouth is treated as closed.")]
        [SerializeField] private float silenceThreshold = 0.02f;
        [SerializeField] private float openSpeed = 22f;
        [SerializeField] private float closeSpeed = 16f;

        // GetOutputData returns post-effect samples ("the signal leaving the listener,
        // with effects applied"), so the mouth tracks the AUDIBLE voice, speed/pitch incl.
        private readonly float[] _samples = new float[256];
        private AudioSource _source;
        private int[] _indices;
        private int _active;
        private float _timer;
        private float _open;
        private bool _ready;

        private void Awake()
        {
            if (faceRenderer == null) faceRenderer = GetComponentInChildren<SkinnedMeshRenderer>(true);
            if (faceRenderer == null || faceRenderer.sharedMesh == null)
            {
                Debug.LogWarning("[VisemeMouthDriver] No SkinnedMeshRenderer/mesh under " + name + "; disabled.");
                // Disabling stops LateUpdate; _ready also guards in case the component is
                // re-enabled.
                enabled = false;
                return;
            }
            var mesh = faceRenderer.sharedMesh;
            _indices = new int[visemes.Length];
            for (int i = 0; i < visemes.Length; i++)
            {
                _indices[i] = mesh.GetBlendShapeIndex(visemes[i]);
                if (_indices[i] < 0)
                    Debug.LogWarning("[VisemeMouthDriver] Viseme '" + visemes[i] + "' not found on '" + mesh.name + "'.");
            }
            _ready = true;
        }

        private float CurrentRms()
        {
            // A stopped or absent source yields 0, below silenceThreshold, so the mouth closes.
            if (_source == null || !_source.isPlaying) return 0f;
            _source.GetOutputData(_samples, 0);
            float sum = 0f;
            for (int i = 0; i < _samples.Length; i++) sum += _samples[i] * _samples[i];
            return Mathf.Sqrt(sum / _samples.Length);
        }

        // LateUpdate: Animator writes blendshapes in Update, so setting here always wins.
        private void LateUpdate()
        {
            if (!_ready) return;
            // Fetched lazily here rather than in Awake so an AudioSource added after startup is
            // still picked up; until one exists the RMS reads zero and the mouth closes.
            if (_source == null) _source = GetComponent<AudioSource>();

            float rms = CurrentRms();
            bool talking = rms > silenceThreshold;
            // Example: RMS 0.05 times gain 15 gives 0.75 open; anything at or above about 0.067
            // clamps to fully open.
            float target = talking ? Mathf.Clamp01(rms * amplitudeGain) : 0f;
            float dt = Time.deltaTime;
            // Separate rates let the mouth snap open faster than it relaxes; MoveTowards limits
            // the step to speed * dt per frame, so 22/s opens fully in about 0.045s.
            float speed = target > _open ? openSpeed : closeSpeed;
            _open = Mathf.MoveTowards(_open, target, speed * dt);

            // Pick ONE viseme; advance to a different one every switchInterval while talking.
            if (talking && visemes.Length > 1)
            {
                _timer += dt;
                if (_timer >= switchInterval)
                {
                    _timer = 0f;
                    // Random.Range with int arguments excludes the upper bound, so this draws from
                    // Length-1 slots; bumping values at or above _active skips the current one.
                    // With 5 visemes and _active 2, draws 0..3 map to 0,1,3,4.
                    int next = Random.Range(0, visemes.Length - 1);
                    if (next >= _active) next++; // never repeat the same viseme
                    _active = next;
                }
            }

            // Every listed viseme is zeroed each frame before one is set, so a previously active
            // shape never lingers when _active changes. Missing shapes (index -1) are skipped.
            for (int i = 0; i < _indices.Length; i++)
                if (_indices[i] >= 0) faceRenderer.SetBlendShapeWeight(_indices[i], 0f);
            // The _active bound check covers an inspector edit that shortens visemes; _open near
            // zero leaves all shapes at 0 so the mouth rests closed.
            if (_open > 0.001f && _active < _indices.Length && _indices[_active] >= 0)
                faceRenderer.SetBlendShapeWeight(_indices[_active], _open * maxWeight);
        }
    }
}
