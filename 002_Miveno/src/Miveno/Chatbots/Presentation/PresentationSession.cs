/*
 * Holds the room's single presentation and relays its traffic over Mirror. The presenter's client
 * calls the Request/Send methods, the server handler for each message type forwards it to every
 * client, and each client's handler raises the matching event. Only begin and end change server
 * state; they update two SyncVars that replicate the running flag and presenter to all clients. On
 * clients, a turn's mp3 arrives in numbered parts and is rebuilt by a reassembler before
 * OnTurnAudioBytesReady fires. Server handlers are registered in OnStartServer and client handlers
 * in OnStartClient, so each side only handles messages after its own start.
 */
using System;
using Miveno.Chatbots.Team.Core;
using Mirror;

namespace Miveno.Chatbots.Presentation
{
    /// <summary>
    /// Networked state of the one presentation in the room: the presenter's requests go to the
    /// server, which relays begin, prompts, turns (text and mp3) and the end to every client's
    /// events. A second begin while one runs is refused to its sender; the presenter is whoever
    /// sent the accepted begin. The mp3 travels in parts under the message size cap.
    /// </summary>
    public class PresentationSession : NetworkBehaviour
    {
        /// <summary>
        /// Set in Awake, so it points at whichever instance woke last.
        /// </summary>
        public static PresentationSession Instance;

        /// <summary>Largest audio part per message, well under Mirror's reliable message cap.</summary>
        public const int MaxAudioChunkBytes = 16 * 1024;

        /// <summary>
        /// Written only by the server handlers and OnStopServer; as a SyncVar its value replicates
        /// to clients, which read it through IsActive.
        /// </summary>
        [SyncVar] private bool active;
        /// <summary>
        /// netId of the presenter's player object, or 0 while no presentation runs.
        /// </summary>
        [SyncVar] private uint presenterNetId;

        public bool IsActive => active;
        public uint PresenterNetId => presenterNetId;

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

        /// <summary>
        /// Client-side store of the audio parts received so far, keyed by turn; cleared on every
        /// begin and end.
        /// </summary>
        private readonly AudioReassembler _audio = new AudioReassembler();

        public struct BeginMessage : NetworkMessage
        {
            public string title;
            public string presenterName;
            public uint presenterNetId;
            public string teamId;
        }

        public struct PromptMessage : NetworkMessage
        {
            public string speaker;
            public string text;
        }

        public struct TurnTextMessage : NetworkMessage
        {
            public int turnId;
            public string characterId;
            public string speaker;
            public string rawText;
            public bool audioExpected;
            public uint avatarNetId;
        }

        /// <summary>One part of a turn's mp3; count 0 tells that the audio failed.</summary>
        public struct TurnAudioMessage : NetworkMessage
        {
            public int turnId;
            public int index;
            public int count;
            public byte[] chunk;
        }

        public struct EndMessage : NetworkMessage
        {
        }

        public struct RejectedMessage : NetworkMessage
        {
            public string reason;
        }

        private void Awake() { Instance = this; }

        /// <summary>
        /// Begin and End go through handlers that check or update state; prompts, turn texts and
        /// audio parts are forwarded unchanged to all clients, the sender included.
        /// </summary>
        public override void OnStartServer()
        {
            NetworkServer.RegisterHandler<BeginMessage>(OnServerBegin);
            NetworkServer.RegisterHandler<PromptMessage>((conn, m) => NetworkServer.SendToAll(m));
            NetworkServer.RegisterHandler<TurnTextMessage>((conn, m) => NetworkServer.SendToAll(m));
            NetworkServer.RegisterHandler<TurnAudioMessage>((conn, m) => NetworkServer.SendToAll(m));
            NetworkServer.RegisterHandler<EndMessage>(OnServerEnd);
        }

        /// <summary>A room that stops takes its presentation with it.</summary>
        public override void OnStopServer()
        {
            active = false;
            presenterNetId = 0;
        }

        public override void OnStartClient()
        {
            // Clearing here drops parts left over from an earlier presentation so they cannot mix
            // with new turns.
            NetworkClient.RegisterHandler<BeginMessage>(m =>
            {
                _audio.Clear();
                OnBegin?.Invoke(m.title, m.presenterName, m.presenterNetId, m.teamId);
            });
            NetworkClient.RegisterHandler<PromptMessage>(m => OnUserPrompt?.Invoke(m.speaker, m.text));
            NetworkClient.RegisterHandler<TurnTextMessage>(m =>
                OnTurnText?.Invoke(m.turnId, m.characterId, m.speaker, m.rawText, m.audioExpected, m.avatarNetId));
            NetworkClient.RegisterHandler<TurnAudioMessage>(OnClientTurnAudio);
            NetworkClient.RegisterHandler<EndMessage>(_ =>
            {
                _audio.Clear();
                OnEnd?.Invoke();
            });
            NetworkClient.RegisterHandler<RejectedMessage>(m => OnRejected?.Invoke(m.reason));
        }

        // ---------------- client → server ----------------

        public void RequestBegin(string presenterName, string title, string teamId)
        {
            // presenterNetId is left unset because the server overwrites it with the sender's own
            // netId.
            NetworkClient.Send(new BeginMessage { presenterName = presenterName, title = title, teamId = teamId });
        }

        public void SendUserPrompt(string speaker, string text)
        {
            NetworkClient.Send(new PromptMessage { speaker = speaker, text = text });
        }

        public void SendTurnText(int turnId, string characterId, string speaker, string rawText, bool audioExpected, uint avatarNetId)
        {
            NetworkClient.Send(new TurnTextMessage
            {
                turnId = turnId, characterId = characterId, speaker = speaker,
                rawText = rawText, audioExpected = audioExpected, avatarNetId = avatarNetId
            });
        }

        /// <summary>
        /// Each part carries its index and the total count so receivers can tell when a turn is
        /// complete; all parts of one turn go out in one loop.
        /// </summary>
        public void SendTurnAudio(int turnId, byte[] mp3)
        {
            var parts = AudioChunker.Split(mp3, MaxAudioChunkBytes);
            for (int i = 0; i < parts.Count; i++)
                NetworkClient.Send(new TurnAudioMessage { turnId = turnId, index = i, count = parts.Count, chunk = parts[i] });
        }

        public void SendTurnAudioFailed(int turnId)
        {
            // Only turnId is set, so count keeps its default 0, the marker that the turn's audio
            // failed.
            NetworkClient.Send(new TurnAudioMessage { turnId = turnId });
        }

        public void End()
        {
            NetworkClient.Send(new EndMessage());
        }

        // ---------------- server ----------------

        private void OnServerBegin(NetworkConnectionToClient conn, BeginMessage m)
        {
            // A refusal goes only to the sender's connection and leaves the running presentation
            // as it is.
            if (active)
            {
                conn.Send(new RejectedMessage { reason = "Es läuft bereits eine Präsentation" });
                return;
            }
            active = true;
            // The presenter is taken from the sending connection's player object, so a client
            // cannot claim another netId; for example, a sender whose player has netId 7 makes
            // PresenterNetId 7 on every client.
            presenterNetId = conn.identity.netId;
            m.presenterNetId = presenterNetId;
            NetworkServer.SendToAll(m);
        }

        private void OnServerEnd(NetworkConnectionToClient conn, EndMessage m)
        {
            // Clears the state for any sender and broadcasts the end so every client's reassembler
            // is emptied.
            active = false;
            presenterNetId = 0;
            NetworkServer.SendToAll(m);
        }

        // ---------------- client ----------------

        private void OnClientTurnAudio(TurnAudioMessage m)
        {
            // A count of 0 never comes from SendTurnAudio's parts, so it marks failure; any parts
            // already stored for that turn are dropped before OnTurnAudioFailed fires.
            if (m.count == 0)
            {
                _audio.Forget(m.turnId);
                OnTurnAudioFailed?.Invoke(m.turnId);
            }
            else if (_audio.Add(m.turnId, m.index, m.count, m.chunk))
            {
                // Add returns true once this part completes the turn, and only then are the bytes
                // taken and handed to listeners.
                OnTurnAudioBytesReady?.Invoke(m.turnId, _audio.TryTake(m.turnId));
            }
        }
    }
}
