// Part of the Mirror stand-in: the host loop. After each frame it compares every spawned object's
// [SyncVar] fields with their last values and calls the hooks; it clears Mirror's state on Engine.Reset.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityStandIn;

namespace Mirror
{
    internal static class HostMode
    {
        struct SyncVarInfo
        {
            public FieldInfo field;
            public MethodInfo hook;
        }

        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly ConcurrentDictionary<Type, SyncVarInfo[]> s_syncVars = new ConcurrentDictionary<Type, SyncVarInfo[]>();
        static bool s_hooked;

        internal static void Hook()
        {
            if (s_hooked)
            {
                return;
            }
            s_hooked = true;
            Engine.AfterFrame += Scan;
            Engine.OnReset += () =>
            {
                NetworkServer.ResetState();
                NetworkServer.s_nextNetId = 1;
                NetworkClient.ResetState();
                NetworkManager.s_singleton = null;
            };
        }

        internal static void Safe(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        static SyncVarInfo[] SyncVars(Type type) => s_syncVars.GetOrAdd(type, t =>
        {
            List<SyncVarInfo> list = new List<SyncVarInfo>();
            for (Type c = t; c != null && c != typeof(NetworkBehaviour); c = c.BaseType)
            {
                foreach (FieldInfo f in c.GetFields(Flags))
                {
                    SyncVarAttribute a = f.GetCustomAttribute<SyncVarAttribute>();
                    if (a != null)
                    {
                        list.Add(new SyncVarInfo { field = f, hook = string.IsNullOrEmpty(a.hook) ? null : FindHook(t, a.hook) });
                    }
                }
            }
            return list.ToArray();
        });

        static MethodInfo FindHook(Type type, string name)
        {
            for (Type c = type; c != null; c = c.BaseType)
            {
                MethodInfo m = c.GetMethods(Flags).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 2);
                if (m != null)
                {
                    return m;
                }
            }
            // A hook that is not found is only logged, and the SyncVar then changes without a
            // hook. Mirror's Weaver fails the build instead.
            Debug.LogError("SyncVar hook " + type.Name + "." + name + "(old, new) not found.");
            return null;
        }

        /// <summary>A spawned object's SyncVars are remembered; later changes call their hooks.</summary>
        internal static void Track(NetworkIdentity id)
        {
            foreach (NetworkBehaviour b in id.NetworkBehaviours)
            {
                b.m_syncValues = SyncVars(b.GetType()).Select(s => s.field.GetValue(b)).ToArray();
            }
        }

        /// <summary>GeneratedSyncVarSetter called the hook itself: the field of that hook is up to date.</summary>
        internal static void Seen(NetworkBehaviour b, string hookName, object value)
        {
            if (b.m_syncValues == null)
            {
                return;
            }
            SyncVarInfo[] vars = SyncVars(b.GetType());
            for (int i = 0; i < vars.Length; i++)
            {
                if (vars[i].hook != null && vars[i].hook.Name == hookName)
                {
                    b.m_syncValues[i] = value;
                }
            }
        }

        static void Scan()
        {
            foreach (NetworkIdentity id in NetworkServer.spawned.Values.ToArray())
            {
                if (id == null)
                {
                    continue;
                }
                foreach (NetworkBehaviour b in id.NetworkBehaviours)
                {
                    if (b.m_syncValues == null)
                    {
                        continue;
                    }
                    SyncVarInfo[] vars = SyncVars(b.GetType());
                    for (int i = 0; i < vars.Length; i++)
                    {
                        // A field written directly is noticed only here, after the frame. Its hook
                        // then runs once, with the value remembered before and the value now, and
                        // a change undone within the frame runs no hook. Mirror's Weaver turns
                        // such writes into setter calls that run the hook at the assignment.
                        object now = vars[i].field.GetValue(b);
                        object old = b.m_syncValues[i];
                        if (!Equals(old, now))
                        {
                            b.m_syncValues[i] = now;
                            MethodInfo hook = vars[i].hook;
                            if (hook != null)
                            {
                                Safe(() => hook.Invoke(b, new[] { old, now }));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>OnStopLocalPlayer (for the own player) and OnStopClient on the object's behaviours.</summary>
        internal static void StopOnClient(NetworkIdentity id)
        {
            NetworkBehaviour[] behaviours = id.NetworkBehaviours;
            foreach (NetworkBehaviour b in (object)NetworkClient.localPlayer == id ? behaviours : new NetworkBehaviour[0])
            {
                Safe(b.OnStopLocalPlayer);
            }
            foreach (NetworkBehaviour b in behaviours)
            {
                Safe(b.OnStopClient);
            }
        }

        /// <summary>Stops the object on the host's client (OnStopLocalPlayer, OnStopClient) and on the server, and forgets its net id.</summary>
        internal static void Unspawn(NetworkIdentity id)
        {
            NetworkBehaviour[] behaviours = id.NetworkBehaviours;
            if (NetworkClient.spawned.Remove(id.netId))
            {
                StopOnClient(id);
            }
            if (NetworkServer.spawned.Remove(id.netId))
            {
                foreach (NetworkBehaviour b in behaviours)
                {
                    Safe(b.OnStopServer);
                }
            }
            if ((object)NetworkClient.localPlayer == id)
            {
                NetworkClient.localPlayer = null;
                if (NetworkClient.connection != null)
                {
                    NetworkClient.connection.identity = null;
                }
            }
            if (id.connectionToClient != null && (object)id.connectionToClient.identity == id)
            {
                id.connectionToClient.identity = null;
            }
            foreach (NetworkBehaviour b in behaviours)
            {
                b.m_syncValues = null;
            }
            id.netId = 0;
            id.connectionToClient = null;
        }
    }
}
