namespace _Miveno.Scripts.UI
{
    /// <summary>
    /// What the local user is doing; Lobby until the local player spawns.
    /// </summary>
    public enum GameState
    {
        Lobby,
        Normal,
        Chatting,
        Instructions,
        ScreenShotMode,
        EmoteWheel,
        EmotePanel,
        BuildMode,
        ColoringMenu,
        Sitzplaner
    }
}
