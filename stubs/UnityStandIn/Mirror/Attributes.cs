// Stand-in of Mirror's attributes. Without a weaver, Commands and Rpcs run as plain calls;
// SyncVar hooks are called by the host loop (HostMode) and by GeneratedSyncVarSetter.
using System;

namespace Mirror
{
    /// <summary>A field synchronised from server to clients; hook names a method (old, new) called on change.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
        public string hook;
    }

    /// <summary>A client-to-server call (runs in place here).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public int channel = 0;
        public bool requiresAuthority = true;
    }

    /// <summary>A server-to-all-clients call (runs in place here).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
        public int channel = 0;
        public bool includeOwner = true;
    }

    /// <summary>A server-to-one-client call (runs in place here).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute
    {
        public int channel = 0;
    }

    /// <summary>Marks a method meant to run on the server only (not enforced here).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute
    {
    }

    /// <summary>Marks a Unity callback meant to run on the server only (not enforced here).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerCallbackAttribute : Attribute
    {
    }
}
