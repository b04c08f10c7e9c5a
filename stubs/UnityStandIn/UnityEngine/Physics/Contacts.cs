// Stand-in of Unity's physics contacts (UnityEngine): after each frame, colliders whose bounds overlap send
// OnTriggerEnter/Exit (one of them a trigger) or OnCollisionEnter/Exit (neither a trigger) to the behaviours
// of both objects. As in Unity, a pair counts only when one side has a Rigidbody or is a CharacterController.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityStandIn;

namespace UnityEngine
{
    public partial class Collider
    {
        static Collider()
        {
            Engine.AfterFrame += Physics.UpdateContacts;
            Engine.OnReset += () => Physics.s_contacts.Clear();
        }
    }

    public static partial class Physics
    {
        internal static readonly HashSet<(Collider, Collider)> s_contacts = new HashSet<(Collider, Collider)>();

        internal static void UpdateContacts()
        {
            Collider[] all = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToArray();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
            {
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider a = all[i], b = all[j];
                    if (Moves(a) || Moves(b))
                    {
                        Bounds x = a.bounds, y = b.bounds;
                        // Only axis-aligned bounds are tested, once after each frame, and no
                        // OnTriggerStay or OnCollisionStay is ever sent, unlike Unity, which tests
                        // the collider shapes in each physics step and sends Stay messages while
                        // contact lasts.
                        if (x.min.x < y.max.x && x.max.x > y.min.x && x.min.y < y.max.y && x.max.y > y.min.y && x.min.z < y.max.z && x.max.z > y.min.z)
                        {
                            now.Add((a, b));
                        }
                    }
                }
            }
            foreach ((Collider, Collider) p in now.Where(p => !s_contacts.Contains(p)).ToArray())
            {
                Notify(p, "Enter");
            }
            foreach ((Collider, Collider) p in s_contacts.Where(p => !now.Contains(p)).ToArray())
            {
                if (!Object.IsNull(p.Item1) && !Object.IsNull(p.Item2))
                {
                    Notify(p, "Exit");
                }
            }
            s_contacts.Clear();
            s_contacts.UnionWith(now);
        }

        static bool Moves(Collider c) => c is CharacterController || c.GetComponentInParent<Rigidbody>() != null;

        static void Notify((Collider a, Collider b) p, string phase)
        {
            bool trigger = p.a.isTrigger || p.b.isTrigger;
            // The Collision passed carries only collider and its other members keep their
            // defaults, unlike Unity, which also fills in contacts, impulse and relative velocity.
            Send(p.a.gameObject, trigger ? "OnTrigger" + phase : "OnCollision" + phase, trigger ? p.b : (object)new Collision { collider = p.b });
            Send(p.b.gameObject, trigger ? "OnTrigger" + phase : "OnCollision" + phase, trigger ? p.a : (object)new Collision { collider = p.a });
        }

        /// <summary>Calls the message (one parameter) on every behaviour of the object, disabled ones included, as Unity does.</summary>
        static void Send(GameObject go, string message, object arg)
        {
            foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>())
            {
                for (System.Type t = b.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, new[] { arg.GetType() }, null);
                    if (m != null)
                    {
                        try
                        {
                            m.Invoke(b, new[] { arg });
                        }
                        catch (TargetInvocationException e)
                        {
                            Debug.LogException(e.InnerException, b);
                        }
                        break;
                    }
                }
            }
        }
    }
}
