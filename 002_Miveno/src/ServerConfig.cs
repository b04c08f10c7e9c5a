/*
 * Holds a server reply; UIPanelManager compares its version with Application.version.
 */
using System;

[Serializable]
public class ServerConfig
{
    public bool Error;
    public string version;
}
