using UnityEngine;

namespace Miveno.Chatbots.Team
{
    /// <summary>
    /// Audio-driven lip sync as a nod: watches the avatar's AudioSource loudness and pitches the
    /// head bone on that RMS, bobbing with a sine plus a steady lean while speaking. Silence
    /// settles the level back to zero and the head is left to its animation.
    ///
    /// The head bone is found by exact name first, then by the first transform whose name
    /// contains it (case-insensitive).
    /// </summary>
    public class AvatarLipSync : MonoBehaviour
    {
        [Header("Head bone")]
        [Tooltip("Bone that pitches the head (the skull/face mesh is weighted to it). DEF-spine.006 on the dummy rigs.")]
        [SerializeField] private string headBone = "DEF-spine.006";

        [Header("Nod motion")]
        [Tooltip("Peak bob (degrees) at full speech loudness. Negative flips the nod direction.")]
        [SerializeField] private float nodAmplitude = 8f;
        [Tooltip("Bob frequency (Hz) of the nod while speaking.")]
        [SerializeField] private float nodSpeed = 1.8f;
        [Tooltip("Steady forward lean (degrees) held while speaking, on top of the bob.")]
        [SerializeField] private float speakingLean = 3f;
        [Tooltip("Multiplies raw audio RMS (speech RMS is quiet, ~0.05-0.2).")]
        [SerializeField] private float amplitudeGain = 9f;
        [Tooltip("How fast the talking level ramps up/down (per second).")]
        [SerializeField] private float levelSmoothing = 8f;

        private AudioSource _source;
        private Transform _head;
        /// <summary>
        /// Rest pose captured in Awake; each frame starts from it so the nod does not pile up.
        /// </summary>
        private Quaternion _headRestLocal;
        private float _level;
        private readonly float[] _samples = new float[256];

        private void Awake()
        {
            _head = FindBone(transform, headBone);
            if (_head != null)
                _headRestLocal = _head.localRotation;
            else
                Debug.LogWarning($"[AvatarLipSync] Head bone '{headBone}' not found under {name}; nod disabled.");
        }

        private static Transform FindBone(Transform root, string needle)
        {
            var transforms = root.GetComponentsInChildren<Transform>(true);
            // An exact name wins over a substring match, so a bone whose name merely contains the
            // needle is not picked by mistake.
            foreach (var t in transforms)
                if (t.name == needle) return t;
            var lower = needle.ToLowerInvariant();
            foreach (var t in transforms)
                if (t.name.ToLowerInvariant().Contains(lower)) return t;
            return null;
        }

        private float CurrentRms()
        {
            if (_source == null || !_source.isPlaying)
                return 0f;
            _source.GetOutputData(_samples, 0);
            float sum = 0f;
            for (int i = 0; i < _samples.Length; i++)
                sum += _samples[i] * _samples[i];
            return Mathf.Sqrt(sum / _samples.Length);
        }

        private void LateUpdate()
        {
            if (_head == null)
                return;
            if (_source == null)
                _source = GetComponent<AudioSource>();   // re-find if TTS added it later

            float talking = Mathf.Clamp01(CurrentRms() * amplitudeGain);
            _level = Mathf.MoveTowards(_level, talking, levelSmoothing * Time.deltaTime);
            // Near silence leaves the head untouched, so the animation keeps full control.
            if (_level <= 0.001f)
                return;

            float bob = Mathf.Sin(Time.time * nodSpeed * 2f * Mathf.PI) * nodAmplitude * _level
                        + speakingLean * _level;
            // The rest rotation is reapplied before the nod, then the bob is added about the
            // avatar's right axis in world space.
            _head.localRotation = _headRestLocal;
            _head.rotation = Quaternion.AngleAxis(bob, transform.right) * _head.rotation;
        }
    }
}
