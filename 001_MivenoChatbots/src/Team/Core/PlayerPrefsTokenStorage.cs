using UnityEngine;

namespace Miveno.Chatbots.Team.Core
{
    /// <summary>
    /// PlayerPrefs persistence boundary for the game key. Pure decisions stay in
    /// PlayerTokenStore and friends.
    ///
    /// One field stores the minted kb_sk_ key. It is stored obfuscated, NOT as
    /// plaintext. Obfuscation raises the bar against casual prefs inspection but
    /// is not strong crypto.
    /// </summary>
    public class PlayerPrefsTokenStorage : ITokenStorage
    {
        const string Key = "kia_player_token";

        /// <summary>
        /// An absent entry reads as an empty string, which the store treats as no token.
        /// </summary>
        public string Read() => PlayerPrefs.GetString(Key, "");
        /// <summary>
        /// Save is called right after each change so the value reaches disk at once instead of
        /// waiting for application quit.
        /// </summary>
        public void Write(string value) { PlayerPrefs.SetString(Key, value); PlayerPrefs.Save(); }
        public void Delete() { PlayerPrefs.DeleteKey(Key); PlayerPrefs.Save(); }
    }
}
