// Stand-in of Unity's animation assets and Animator (UnityEngine): data holders; the Animator keeps its controller's
// parameters and the triggers set on it (no state machine consumes them).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    /// <summary>One parameter of an animator controller.</summary>
    public partial class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
        public int nameHash => name.GetHashCode();
    }

    /// <summary>An animation clip; the stand-in holds its length only (settable, so the start can make placeholders).</summary>
    public partial class AnimationClip : Object
    {
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
    }

    /// <summary>A controller asset; the stand-in holds the parameters its state machine would declare.</summary>
    public partial class RuntimeAnimatorController : Object
    {
        public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
    }

    public partial class Avatar : Object
    {
    }

    public partial class AvatarMask : Object
    {
    }

    /// <summary>Animator: stores its avatar, controller and root-motion flag; a trigger of the controller stays set until reset.</summary>
    public partial class Animator : Behaviour
    {
        readonly HashSet<string> m_triggers = new HashSet<string>();

        public Avatar avatar { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }
        public float speed { get; set; } = 1f;
        public AnimatorControllerParameter[] parameters => runtimeAnimatorController != null ? runtimeAnimatorController.parameters : new AnimatorControllerParameter[0];

        public void SetTrigger(string name)
        {
            if (Array.Exists(parameters, p => p.name == name && p.type == AnimatorControllerParameterType.Trigger))
            {
                m_triggers.Add(name);
            }
            else
            {
                Debug.LogWarning("Parameter '" + name + "' does not exist.");
            }
        }

        public void ResetTrigger(string name)
        {
            m_triggers.Remove(name);
        }

        /// <summary>A trigger parameter reads true while it is set.</summary>
        public bool GetBool(string name) => m_triggers.Contains(name);
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    /// <summary>A curve of keyframes, evaluated as cubic Hermite segments from the keys' tangents.</summary>
    [Serializable]
    public partial class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys ?? new Keyframe[0];
        }

        public int length => keys.Length;

        public float Evaluate(float time)
        {
            if (keys.Length == 0)
            {
                return 0f;
            }
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe a = keys[i - 1], b = keys[i];
                if (time <= b.time)
                {
                    float dt = b.time - a.time;
                    if (dt <= 0f)
                    {
                        return b.value;
                    }
                    float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
                    return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * a.outTangent * dt
                        + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * b.inTangent * dt;
                }
            }
            return keys[keys.Length - 1].value;
        }
    }
}
