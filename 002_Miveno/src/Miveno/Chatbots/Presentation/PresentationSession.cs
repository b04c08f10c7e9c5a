using System;
using Mirror;

namespace Miveno.Chatbots.Presentation
{
    /// <summary>
    /// Networked state of the one presentation in the room: the presenter's requests go to the
    /// server, which relays begin, prompts, turns (text and mp3) and the end to every client's
    /// events. The networking is a later job.
    /// </summary>
    public class PresentationSession : NetworkBehaviour
    {
        public static PresentationSession Instance;

        public bool IsActive { get; private set; }
        public uint PresenterNetId { get; private set; }

        /// <summary>(title, presenterName, presenterNetId, teamId); teamId is "" for a single character.</summary>
        public event Action<string, string, uint, string> OnBegin;
        /// <summary>(speaker, text)</summary>
        public event Action<string, string> OnUserPrompt;
        /// <summary>(turnId, characterId, speaker, rawText, audioExpected, avatarNetId)</summary>
        public event Action<int, string, string, string, bool, uint> OnTurnText;
        /// <summary>(turnId, mp3)</summary>
        public event Action<int, byte[]> OnTurnAudioBytesReady;
        public event Action<int> OnTurnAudioFailed;
        public event Action OnEnd;
        /// <summary>(reason)</summary>
        public event Action<string> OnRejected;

        private void Awake() { Instance = this; }

        public void RequestBegin(string presenterName, string title, string teamId) { }
        public void SendUserPrompt(string speaker, string text) { }
        public void SendTurnText(int turnId, string characterId, string speaker, string rawText, bool audioExpected, uint avatarNetId) { }
        public void SendTurnAudio(int turnId, byte[] mp3) { }
        public void SendTurnAudioFailed(int turnId) { }
        public void End() { }
    }
}
