using System;
using UnityEngine;

namespace Miveno.Chatbots.Team.Core
{
    /// <summary>
    /// Raw key/value seam under PlayerTokenStore. The runtime implementation
    /// stores the obfuscated value in PlayerPrefs; tests inject a fake instead.
    /// </summary>
    public interface ITokenStorage
    {
        string Read();
        void Write(string value);
        void Delete();
    }

    /// <summary>
    /// Game-key persistence contract.
    /// One contract, runtime PlayerPrefs storage (obfuscated at rest).
    /// </summary>
    public class PlayerTokenStore
    {
        public const string Prefix = "kb_sk_";

        readonly ITokenStorage _storage;
        static PlayerTokenStore _default;

        public event Action OnTokenChanged;

        public PlayerTokenStore(ITokenStorage storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// This decodes the stored value on every call, so an entry that cannot be decoded reads as
        /// having no token.
        /// </summary>
        public bool HasToken => !string.IsNullOrEmpty(CurrentToken);

        /// <summary>
        /// Decoded plaintext key. A stored value the codec cannot decode yields an
        /// empty token (the local HasToken gate then skips the call), never a crash.
        /// </summary>
        public string CurrentToken
        {
            get
            {
                var stored = _storage.Read();
                return string.IsNullOrEmpty(stored) ? "" : TokenObfuscator.Decode(stored);
            }
        }

        public void Save(string token)
        {
            // The key is trimmed before it is encoded; null or whitespace-only input stores an
            // empty string.
            _storage.Write(TokenObfuscator.Encode((token ?? "").Trim()));
            // Listeners are notified after every Save or Clear, even when the value did not
            // change.
            OnTokenChanged?.Invoke();
        }

        public void Clear()
        {
            _storage.Delete();
            OnTokenChanged?.Invoke();
        }

        /// <summary>True when the value has the kb_sk_ prefix (lenient).</summary>
        public static bool IsWellFormed(string token)
        {
            // Only the trimmed value has to start with the prefix; the rest of the key is not
            // checked. The comparison uses StartsWith(string), which is culture-sensitive.
            return !string.IsNullOrEmpty(token) && token.Trim().StartsWith(Prefix);
        }

        /// <summary>
        /// Process-wide instance shared by all avatars and panels.
        /// </summary>
        public static PlayerTokenStore Default
        {
            get
            {
                // The instance is created lazily with no lock, so first access is expected to
                // happen on one thread.
                if (_default == null) _default = new PlayerTokenStore(new PlayerPrefsTokenStorage());
                return _default;
            }
        }
    }
}
