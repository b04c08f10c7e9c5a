/*
 * Runs one client's side of a networked presentation: a presenter asks either a whole team or one
 * character, the AI answer becomes numbered turns, and every client replays those turns as avatar
 * speech with a typed-out transcript. The presenter's launch methods store routing state and ask
 * the shared session to begin. The session's synced events (begin, prompt, turn text, audio bytes
 * or failure, end, rejection) then drive the panel, a FIFO playback queue and a turn-keyed audio
 * cache on every client. Only the presenter submits prompts, streams the reply and broadcasts each
 * turn's text plus optional mp3 bytes; viewers wait a bounded time for those bytes. Generation
 * counters make coroutines and stream callbacks from an ended or restarted session drop out.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Miveno.Chatbots.Team;
using Miveno.Chatbots.Team.Core;
using Miveno.Chatbots.UI;
using _Miveno.Scripts.AssetLibrary;
using _Miveno.Scripts.Chatbots.Tts;
using KIAssistent;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Miveno.Chatbots.Presentation
{
    /// <summary>
    /// Client-side controller for synced presentations, dual-mode:
    ///
    /// TEAM PRESENTATION — each question goes to the whole team; the KI-Management answer
    /// is replayed per character through each avatar's own TTS voice.
    ///
    /// CHARACTER PRESENTATION — only this one character is asked; the reply streams
    /// through the regular KIAssistant path (own session).
    ///
    /// The panel is shown on every client. Interaction is presenter-only: viewers render
    /// the transcript and play the presenter's audio, but see no input row, and their
    /// close button only hides their local panel (ending is presenter-only).
    ///
    /// Typing lock (presenter): a focused input field blocks movement and hotkeys on this client.
    /// </summary>
    public class PresentationController : MonoBehaviour
    {
        /// <summary>
        /// Team mode queries KITeamClient and can yield several turns per question; Character mode
        /// queries KIAssistentClient and yields exactly one turn per answer.
        /// </summary>
        private enum PresentationKind { Team, Character }

        /// <summary>
        /// Assigned in Awake; a second controller destroys its own GameObject, so the first one
        /// stays the singleton.
        /// </summary>
        public static PresentationController Instance { get; private set; }

        private PresentationSession Session => PresentationSession.Instance;
        /// <summary>
        /// False while no session object exists yet, so callers may query it before the session has
        /// spawned.
        /// </summary>
        public bool PresentationActive => Session != null && Session.IsActive;
        public bool IAmPresenter => _amPresenter;

        // Routing context of the running presentation (set from the synced
        // session events).
        public string PresentingTeamId => _teamId;
        /// <summary>
        /// _kind is only set by the local launch methods, so a client that never launched keeps the
        /// enum default Team and gets null here.
        /// </summary>
        public string PresentingCharacterId => _kind == PresentationKind.Character ? _characterId : null;

        [Header("UI (wired in editor)")]
        [SerializeField] private GameObject panelRoot;
        [SerializeField] private ChatTranscriptView transcript;
        [SerializeField] private TMP_InputField inputField;
        [SerializeField] private Button sendButton;
        [SerializeField] private Button closeButton;
        [SerializeField] private GameObject inputRow;
        [SerializeField] private TMP_Text headerText;
        /// <summary>
        /// Besides hosting bubbles, contentArea is where a missing scrollRect is searched from when
        /// the session binds.
        /// </summary>
        [SerializeField] private RectTransform contentArea;
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private GameObject chatMessagePrefab;

        // ---------------- presenter state ----------------
        private PresentationKind _kind;
        /// <summary>
        /// Set only on the presenter's client; viewers never learn it, and they route turns by the
        /// synced avatar netId instead.
        /// </summary>
        private string _characterId;
        private string _characterTitle;    // presenter-picked headline, local only
        private string _teamId;
        /// <summary>
        /// Per-presentation AI conversation id; Character mode may replace it with the id the
        /// assistant returns.
        /// </summary>
        private string _sessionId;
        /// <summary>
        /// Reset to 0 at each launch and pre-incremented in BroadcastTurn, so the first turn of a
        /// session is 1.
        /// </summary>
        private int _turnId;
        /// <summary>
        /// True from Submit until the stream completes or fails; while set, Submit ignores further
        /// questions.
        /// </summary>
        private bool _busy;

        // ---------------- playback queue ----------------
        private readonly Queue<(int TurnId, string CharacterId, string Speaker, string RawText, bool AudioExpected, uint AvatarNetId)> _queue = new();
        /// <summary>
        /// Upper bound PlayQueue waits per turn for the broadcast clip before playing without it.
        /// </summary>
        private const float AudioGraceSeconds = 12f; // bytes arrive within ~2s normally
        /// <summary>
        /// Keeps a single PlayQueue coroutine running; new turns only enqueue while it is set.
        /// </summary>
        private bool _playing;
        /// <summary>
        /// PlayQueue captures this at start and exits as soon as it no longer matches.
        /// </summary>
        private int _playGen; // bumps on session end → detached yield-return loops bail

        // ---------------- streaming state ----------------
        private int _streamGen; // bumps on session end → stale stream callbacks drop silently
        private ChatbotMessage _currentBubble; // bubble of the turn currently playing
        private TMP_Text _currentCaption; // the bubble currently revealing (BeginReveal)

        // ---------------- typing lock ----------------
        private bool _typingLocked;
        /// <summary>
        /// Filled by LoadTurnClip, possibly out of turn order; PlayQueue removes and destroys each
        /// clip after its turn.
        /// </summary>
        private readonly Dictionary<int, AudioClip> _clipsByTurn = new();
        /// <summary>
        /// Lets PlayQueue stop waiting for a turn's audio early instead of running out the whole
        /// grace period.
        /// </summary>
        private readonly HashSet<int> _audioFailedTurns = new();

        private bool _amPresenter;
        private uint _presenterNetId; // netId of the presenting player (synced at begin)
        private string _pendingPrompt; // open-panel flow: sent automatically once the session begins

        private PresentationWindowChrome _chrome; // collapse + drag header (summon-and-dock window behavior)

        /// <summary>
        /// The panel stays hidden until a begin event arrives.
        /// </summary>
        private void Awake()
        {
            if (Instance == null) Instance = this;
            else { Destroy(gameObject); return; }
            if (panelRoot != null) panelRoot.SetActive(false);
        }

        /// <summary>
        /// The session is a network object that may spawn after this component, so subscribing
        /// waits in a coroutine.
        /// </summary>
        private void OnEnable()
        {
            if (sendButton != null) sendButton.onClick.AddListener(OnSend);
            if (closeButton != null) closeButton.onClick.AddListener(Close);
            StartCoroutine(BindSessionWhenReady());
        }

        /// <summary>
        /// Releasing the typing lock here keeps player movement from staying blocked if this
        /// component goes away mid-typing.
        /// </summary>
        private void OnDisable()
        {
            if (sendButton != null) sendButton.onClick.RemoveListener(OnSend);
            if (closeButton != null) closeButton.onClick.RemoveListener(Close);
            if (Session != null)
            {
                Session.OnBegin -= HandleBegin;
                Session.OnUserPrompt -= HandleUserPrompt;
                Session.OnTurnText -= HandleTurnText;
                Session.OnTurnAudioBytesReady -= HandleTurnAudioBytes;
                Session.OnTurnAudioFailed -= HandleTurnAudioFailed;
                Session.OnEnd -= HandleEnd;
                Session.OnRejected -= HandleRejected;
            }
            SetTypingLock(false);
        }

        /// <summary>
        /// Polls once per frame until the session exists. Each handler is removed before it is
        /// added, so repeated enable cycles never subscribe twice.
        /// </summary>
        private IEnumerator BindSessionWhenReady()
        {
            while (PresentationSession.Instance == null) yield return null;
            var s = PresentationSession.Instance;
            s.OnBegin -= HandleBegin; s.OnBegin += HandleBegin;
            s.OnUserPrompt -= HandleUserPrompt; s.OnUserPrompt += HandleUserPrompt;
            s.OnTurnText -= HandleTurnText; s.OnTurnText += HandleTurnText;
            s.OnTurnAudioBytesReady -= HandleTurnAudioBytes; s.OnTurnAudioBytesReady += HandleTurnAudioBytes;
            s.OnTurnAudioFailed -= HandleTurnAudioFailed; s.OnTurnAudioFailed += HandleTurnAudioFailed;
            s.OnEnd -= HandleEnd; s.OnEnd += HandleEnd;
            s.OnRejected -= HandleRejected; s.OnRejected += HandleRejected;
            // The true argument includes inactive parents, so a ScrollRect is found even while the
            // panel is hidden.
            if (scrollRect == null && contentArea != null)
                scrollRect = contentArea.GetComponentInParent<ScrollRect>(true);
            if (transcript != null)
                transcript.Configure(contentArea, scrollRect, chatMessagePrefab);

            // Send = Enter, like the main chat: MultiLineSubmit wraps the text and raises
            // the submit event on Return.
            if (inputField != null)
            {
                // MultiLineSubmit wraps long text but raises onSubmit on Return instead of
                // inserting a newline.
                inputField.lineType = TMP_InputField.LineType.MultiLineSubmit;
                inputField.onSubmit.RemoveListener(OnSubmitInput);
                inputField.onSubmit.AddListener(OnSubmitInput);
            }
        }

        private void OnSubmitInput(string _)
        {
            // Guard kept in addition to the hidden row, since Submit also refuses non-presenters.
            if (!_amPresenter) return; // viewers see no input row; this is presenter-only
            OnSend();
            // onSubmit deactivates the field — reactivate so the next question can be typed immediately.
            if (inputField != null) inputField.ActivateInputField();
        }

        /// <summary>
        /// The lock state is recomputed every frame; SetTypingLock ignores calls that would not
        /// change it.
        /// </summary>
        private void Update()
        {
            if (panelRoot != null && panelRoot.activeSelf && transcript != null)
                transcript.TickScroll();
            // Keep movement locked while the visible panel's input field is focused (presenter only).
            if (panelRoot != null && panelRoot.activeSelf && _amPresenter)
                SetTypingLock(inputField != null && inputField.isFocused);

            // A lost connection leaves no end event: any client still holding presentation
            // UI, presenter state or queued turns runs the local cleanup of HandleEnd.
            bool hasLocalState = (panelRoot != null && panelRoot.activeSelf) || _amPresenter
                || (_playing || _queue.Count > 0);
            // After HandleEnd hides the panel, clears the presenter flag, stops playback and
            // empties the queue, hasLocalState is false, so this cleanup runs once per disconnect,
            // not every frame.
            if (hasLocalState && !NetworkClient.isConnected) HandleEnd();
        }

        // ---------------- presenter actions ----------------

        /// <summary>Mask "sprechend vorstellen" team launcher.</summary>
        public void BeginAsPresenterTeam(string teamId, string title)
        {
            // Logs and returns without changing any state when the scene has no session.
            if (Session == null)
            {
                Debug.LogWarning("[Presentation] No PresentationSession in scene."); return;
            }
            // Local pre-check; the server may still reject the begin request, which arrives
            // through HandleRejected.
            if (Session.IsActive) { HandleRejected("Es läuft bereits eine Präsentation"); return; }
            _kind = PresentationKind.Team;
            _characterId = null;
            _teamId = teamId;
            // Team mode draws its conversation id from the team client, not from the per-character
            // assistant.
            _sessionId = KITeamClient.Instance.GenerateSessionId();
            _turnId = 0;
            // The team id travels with the begin request so every client learns it through
            // HandleBegin.
            Session.RequestBegin(MyDisplayName(), title, teamId);
        }

        /// <summary>Avatar panel "sprechend vorstellen" character launcher.</summary>
        public void BeginAsPresenterCharacter(string characterId, string title)
        {
            if (Session == null)
            {
                Debug.LogWarning("[Presentation] No PresentationSession in scene."); return;
            }
            // Same pre-checks as the team launcher, plus the assistant client Character mode needs
            // for streaming.
            if (Session.IsActive) { HandleRejected("Es läuft bereits eine Präsentation"); return; }
            if (KIAssistentClient.Instance == null)
            {
                Debug.LogError("[Presentation] KIAssistentClient missing."); return;
            }
            _kind = PresentationKind.Character;
            _characterId = characterId;
            _characterTitle = title;
            _teamId = null;
            // Own fresh agent session (not the viewer's normal chat).
            _sessionId = KIAssistentClient.Instance.GenerateSessionId();
            _turnId = 0;
            // Sends an empty team id; the character id and title stay local to the presenter.
            Session.RequestBegin(MyDisplayName(), title, "");
        }

        private string MyDisplayName()
        {
            string u = MainManager.Instance != null ? MainManager.Instance.UserProfileSettings?.username : null;
            // Falls back to a fixed default when there is no MainManager, profile or username.
            return string.IsNullOrEmpty(u) ? "Präsentator" : u;
        }

        // ---------------- synced events (every client + server) ----------------

        private void HandleBegin(string title, string presenterName, uint presenterNetId, string teamId)
        {
            // Presenter status comes from comparing the synced netId with the local player's; a
            // client without a local player is always a viewer.
            _amPresenter = NetworkClient.localPlayer != null
                && presenterNetId == NetworkClient.localPlayer.netId;
            _presenterNetId = presenterNetId; // observers too: used to find the presenting speaker's avatar
            _teamId = teamId; // both directions: presenter launch sets it; observer clients learn it here
            if (panelRoot != null)
            {
                panelRoot.SetActive(true); // SHOWN — everywhere: viewers read + hear, never interact
                // Reapplied on every begin, so the panel's canvas is forced on top even if
                // something changed it since.
                EnsureTopmostCanvas(panelRoot);
            }
            if (headerText != null) headerText.text = string.IsNullOrEmpty(title) ? "Präsentation" : title;
            if (inputRow != null) inputRow.SetActive(_amPresenter); // viewers see no input row
            // Wipes everything from a previous run. Bumping both generations makes a
            // still-suspended PlayQueue or a late stream callback from that run drop out.
            _queue.Clear();
            _playGen++; _streamGen++;
            // Cleared even though the old coroutine may still be suspended, so the first new turn
            // starts a fresh PlayQueue; the old one exits on its generation check.
            _playing = false;
            _clipsByTurn.Clear(); _audioFailedTurns.Clear();
            StopAllAvatarSpeech(); // no leftover lip-sync from the previous run
            transcript?.Clear();
            if (panelRoot != null)
            {
                // Re-attached on every begin; when the window is restored from collapsed, the
                // current bubble is re-sized and the view scrolled to the bottom.
                _chrome = PresentationWindowChrome.Attach(panelRoot, ResolveChatBox()?.gameObject, Close,
                    onRestored: () => {
                        transcript?.NotifyStreamingCaptionChanged(_currentBubble, _currentCaption);
                        transcript?.ScrollToBottom();
                    });
                _chrome.SetTitle(string.IsNullOrEmpty(title) ? "Präsentation" : title, presenterName);
            }
            // Open-panel flow: the triggering message was held until the session was confirmed;
            // the presenter now sends it through the ordinary Submit path.
            if (_amPresenter && !string.IsNullOrEmpty(_pendingPrompt))
            {
                string pending = _pendingPrompt;
                _pendingPrompt = null;
                Submit(pending);
            }
            else _pendingPrompt = null;
        }

        private void HandleUserPrompt(string speaker, string text)
        {
            // Runs on every client, so viewers see the presenter's question with the presenter's
            // name.
            transcript?.AddUserBubble(text, speaker);
        }

        // Drain synced turns in turn order: optional broadcast mp3 → mouth-synced play.
        private void HandleTurnText(int turnId, string characterId, string speaker, string raw, bool audioExpected, uint avatarNetId)
        {
            // Turns are queued in arrival order; the turn id is used only to match audio, not to
            // reorder.
            _queue.Enqueue((turnId, characterId, speaker, raw, audioExpected, avatarNetId));
            _chrome?.NotifyActivity();
            // Only one PlayQueue runs at a time; turns arriving while it plays simply join the
            // queue.
            if (!_playing) StartCoroutine(PlayQueue());
        }

        /// <summary>
        /// Each payload decodes in its own coroutine, so clips can land out of order; the cache is
        /// keyed by turn id.
        /// </summary>
        private void HandleTurnAudioBytes(int turnId, byte[] mp3) => StartCoroutine(LoadTurnClip(turnId, mp3));

        /// <summary>
        /// Recording the failure ends PlayQueue's wait for this turn immediately.
        /// </summary>
        private void HandleTurnAudioFailed(int turnId) => _audioFailedTurns.Add(turnId);

        // Synced mp3 → temp file → UnityWebRequest decode. On failure the turn is marked
        // as failed and the player falls back to local TTS.
        private IEnumerator LoadTurnClip(int turnId, byte[] mp3)
        {
            // Missing or empty bytes count as a failure so playback does not wait out the grace
            // period.
            if (mp3 == null || mp3.Length == 0) { _audioFailedTurns.Add(turnId); yield break; }
            // The turn id in the file name keeps concurrent decodes of different turns apart; ids
            // restart at 1 each session, so names repeat across sessions.
            string path = System.IO.Path.Combine(Application.temporaryCachePath, $"pres_turn_{turnId}.mp3");
            bool wrote = false;
            try { System.IO.File.WriteAllBytes(path, mp3); wrote = true; }
            catch (System.Exception e) { Debug.LogWarning($"[Presentation] audio write failed: {e.Message}"); }
            if (!wrote) { _audioFailedTurns.Add(turnId); yield break; }
            using (var www = UnityEngine.Networking.UnityWebRequestMultimedia.GetAudioClip("file://" + path, AudioType.MPEG))
            {
                yield return www.SendWebRequest();
                if (www.result == UnityEngine.Networking.UnityWebRequest.Result.Success)
                {
                    AudioClip clip = UnityEngine.Networking.DownloadHandlerAudioClip.GetContent(www);
                    clip.name = $"PresTurn_{turnId}";
                    // Indexer assignment, so a second payload for the same turn replaces the
                    // first.
                    _clipsByTurn[turnId] = clip;
                }
                else { Debug.LogWarning($"[Presentation] audio decode failed: {www.error}"); _audioFailedTurns.Add(turnId); }
            }
            // Best-effort cleanup; a failed delete is ignored and the clip stays usable.
            try { System.IO.File.Delete(path); } catch { }
        }

        /// <summary>
        /// Shared teardown for the synced end event and for a lost connection seen in Update; safe
        /// to run more than once.
        /// </summary>
        private void HandleEnd()
        {
            if (panelRoot != null) panelRoot.SetActive(false);
            transcript?.Clear();
            SetTypingLock(false);
            _amPresenter = false; _presenterNetId = 0;
            // Invalidates running playback and stream callbacks before their state is cleared
            // below.
            _playGen++; _streamGen++;
            _playing = false;
            _queue.Clear();
            _clipsByTurn.Clear(); _audioFailedTurns.Clear();
            _pendingPrompt = null;
            _busy = false;
            // Stream callbacks of the ended session now drop out and would never clear _busy, so
            // the button is re-enabled here.
            if (sendButton != null) sendButton.interactable = true;
            StopAllAvatarSpeech(); // session gone → stop talking
        }

        /// <summary>Silence talking/lip-syncing avatars on this client.</summary>
        private static void StopAllAvatarSpeech()
        {
            // Stops every active AvatarSpeechPlayer in the scene, not only those used by the
            // presentation.
            foreach (var p in Object.FindObjectsOfType<AvatarSpeechPlayer>())
                p.StopSpeaking();
        }

        // A rejection leaves the presenter role as it was: the presenter of the running session
        // (asking another team) still sends to and ends it.
        private void HandleRejected(string reason)
        {
            // Only the held prompt is dropped; presenter flag, busy state and routing data stay as
            // they were.
            _pendingPrompt = null;
            Debug.Log($"[Presentation] Rejected: {reason}");
        }

        /// <summary>
        /// Plays turns one after another. Each pass dequeues a turn, resolves its avatar, adds a
        /// speaker bubble, then either speaks through the avatar (waiting for broadcast audio when
        /// expected) or, with no avatar, types the text out for a length-based time.
        /// </summary>
        private IEnumerator PlayQueue()
        {
            _playing = true;
            int gen = _playGen;
            while (_queue.Count > 0)
            {
                if (gen != _playGen) yield break;
                // Resolve at POP time: a player joining mid-stream may not have spawned this
                // avatar when HandleTurnText ran. avatarNetId is authoritative when valid.
                var t = _queue.Dequeue();
                // The synced netId wins when it maps to a spawned object here; otherwise the
                // character id is searched locally.
                var avatar = ResolveByNetId(t.AvatarNetId) ?? ResolveAvatar(t.CharacterId);
                // Speaker name falls back from the synced name to the avatar's display name, then
                // to a fixed label.
                string speaker = !string.IsNullOrEmpty(t.Speaker) ? t.Speaker : avatar != null ? avatar.DisplayName : "Assistant";
                TMP_Text caption = transcript != null ? transcript.AddAiBubble(speaker) : null;
                _currentCaption = caption;
                // The bubble component is looked up from the caption so transcript sizing calls
                // can address the whole message.
                _currentBubble = caption != null ? caption.GetComponentInParent<ChatbotMessage>() : null;
                if (avatar != null)
                {
                    var player = avatar.GetComponent<AvatarSpeechPlayer>();
                    // The speech component is added on first use, so any avatar can be spoken
                    // through.
                    if (player == null) player = avatar.gameObject.AddComponent<AvatarSpeechPlayer>();
                    AudioClip clip = null;
                    if (t.AudioExpected)
                    {
                        // Placeholder shown while waiting for the broadcast audio.
                        if (caption != null) caption.text = "<i>...</i>";
                        float waited = 0f;
                        // Leaves on clip arrival, failure mark, session change or timeout; at 60
                        // frames per second the grace period is about 720 frames.
                        while (waited < AudioGraceSeconds && gen == _playGen
                               && !_clipsByTurn.ContainsKey(t.TurnId) && !_audioFailedTurns.Contains(t.TurnId))
                        { waited += Time.deltaTime; yield return null; }
                        if (gen != _playGen) yield break;
                        // clip stays null after a timeout or failure, and Speak is then called
                        // without a prepared clip.
                        _clipsByTurn.TryGetValue(t.TurnId, out clip);
                        // Warns only on a timeout; a turn explicitly marked as failed falls back
                        // silently.
                        if (clip == null && !_audioFailedTurns.Contains(t.TurnId))
                            Debug.LogWarning($"[Presentation] Broadcast audio for turn {t.TurnId} never arrived " +
                                $"(waited {AudioGraceSeconds:0}s) — falling back to local TTS. " +
                                "If this repeats, check that ALL clients + server run the same build.");
                    }
                    bool done = false;
                    // Snapshot of the caption so the loop below only re-sizes the bubble when the
                    // text actually changed.
                    string lastCaptionText = _currentCaption != null ? _currentCaption.text : null;
                    transcript?.BeginReveal(caption);
                    // Speak's completion callback is the only thing that ends the wait below apart
                    // from a session change.
                    player.Speak(t.RawText, caption, clip, () => done = true);
                    while (!done)
                    {
                        // break rather than yield break, so EndReveal below still runs for the
                        // abandoned bubble.
                        if (gen != _playGen) break; // session ended → stop polling
                        // Stay glued while the reveal grows the bubble.
                        if (_currentCaption != null && !string.Equals(_currentCaption.text, lastCaptionText))
                        {
                            lastCaptionText = _currentCaption.text;
                            transcript?.NotifyStreamingCaptionChanged(_currentBubble, _currentCaption);
                        }
                        yield return null;
                    }
                    transcript?.EndReveal();
                    // A ended/restarted session must not fall through into the bookkeeping below.
                    if (gen != _playGen) yield break;
                    transcript?.NotifyStreamingCaptionChanged(_currentBubble, _currentCaption);
                    // Destroying the clip frees its decoded audio; the cache entry is removed
                    // right after.
                    if (clip != null) Destroy(clip); // played: its decoded samples go too
                    _clipsByTurn.Remove(t.TurnId);
                    // Removing both entries per turn keeps the two lookups from growing over a
                    // long presentation.
                    _audioFailedTurns.Remove(t.TurnId); // keep both lookups bounded
                }
                else
                {
                    // The non-greedy pattern removes every bracketed tag, so "[happy]Hello
                    // [wave]there" becomes "Hello there".
                    string clean = Regex.Replace(t.RawText, @"\[(.*?)\]", "").Trim();
                    // About 15 characters per second with a one second floor: 45 characters take 3
                    // s, 10 characters take 1 s instead of 0.67 s.
                    float dur = Mathf.Max(1f, clean.Length / 15f);
                    transcript?.BeginReveal(caption);
                    if (caption != null) yield return TypewriteCaption(caption, clean, dur);
                    else yield return new WaitForSeconds(dur);
                    transcript?.EndReveal();
                    // Logged after the reveal so the text still shows even when no avatar exists
                    // on this client.
                    Debug.LogWarning($"[Presentation] No avatar for character_id '{t.CharacterId}'");
                    _clipsByTurn.Remove(t.TurnId);
                    _audioFailedTurns.Remove(t.TurnId);
                }
            }
            // Cleared only by the current generation; after a restart a newer PlayQueue owns the
            // flag.
            if (gen == _playGen) _playing = false;
        }

        // Reveal TMP text over `duration` seconds (used when a turn has no local avatar).
        private IEnumerator TypewriteCaption(TMP_Text caption, string fullText, float duration)
        {
            // Reveals by raising maxVisibleCharacters, so the full text stays in place and layout
            // never shifts.
            if (caption == null) yield break;
            caption.text = fullText;
            // Size the bubble BEFORE the reveal starts.
            transcript?.NotifyStreamingCaptionChanged(_currentBubble, caption);
            caption.maxVisibleCharacters = 0;
            float start = Time.time;
            int total = fullText.Length;
            while (Time.time - start < duration)
            {
                if (caption == null) yield break;
                float p = Mathf.Clamp01((Time.time - start) / duration);
                // Linear reveal: with 40 characters over 4 s, 10 characters show after 1 s.
                caption.maxVisibleCharacters = Mathf.FloorToInt(p * total);
                yield return null;
            }
            // Guarantees the full text shows, since the last frame of the loop may fall short of
            // 100 %.
            if (caption != null) caption.maxVisibleCharacters = total;
        }

        // ---------------- typing lock (presenter only) ----------------

        // Locks movement + game hotkeys while the presentation input is focused; THIS CLIENT only.
        private void SetTypingLock(bool locked)
        {
            // Avoids repeating side effects; Update calls this every frame.
            if (_typingLocked == locked) return;
            _typingLocked = locked;
            if (SimplePlayerMovement.Instance != null) SimplePlayerMovement.Instance.BlockAllInput(locked);
            if (_Miveno.Scripts.HotkeyController.Instance != null) _Miveno.Scripts.HotkeyController.Instance.BlockHotkeys(locked);
            // The banner is placed using the panel's chat box.
            if (locked) _Miveno.Scripts.UI.MovementLockBanner.Show(ResolveChatBox());
            else _Miveno.Scripts.UI.MovementLockBanner.Hide();
        }

        // The panel shares its layer with avatar name labels, which can carry a very
        // high sorting order — the widget must always win the fight.
        private static void EnsureTopmostCanvas(GameObject root)
        {
            var canvas = root.GetComponent<Canvas>();
            if (canvas == null) canvas = root.AddComponent<Canvas>();
            // overrideSorting makes this canvas use its own order instead of its parent canvas's.
            canvas.overrideSorting = true;
            canvas.sortingOrder = 30000;
            // A canvas with its own sorting needs its own GraphicRaycaster for buttons and the
            // input field to receive clicks.
            if (root.GetComponent<GraphicRaycaster>() == null) root.AddComponent<GraphicRaycaster>();
        }

        // The panel's chat box: its fixed Background child when present, else the root.
        private RectTransform ResolveChatBox()
        {
            if (panelRoot == null) return null;
            // Looks for a direct child named Background; any other layout falls back to the panel
            // root.
            var background = panelRoot.transform.Find("Background") as RectTransform;
            return background != null ? background : panelRoot.transform as RectTransform;
        }

        // ---------------- avatar resolution + send ----------------

        // Several instances of one character can share a (team, character) pair, so never
        // take an arbitrary scene order. Multiple matches → the instance NEAREST the presenter
        // wins; netId order is the deterministic fallback (OrderForRouting).
        private AssetLibraryObject ResolveAvatar(string characterId)
        {
            // Candidates are team members only, ordered nearest to the presenter first so every
            // later pick is deterministic.
            var teamMembers = OrderForRouting(Object.FindObjectsOfType<AssetLibraryObject>().Where(a => a.IsTeamMember()));
            var strictMatches = teamMembers.Where(a => a.GetTeamId() == _teamId && a.GetCharacterId() == characterId).ToList();
            // Several instances matching team and character are only logged; the ordered list
            // decides which one plays.
            if (strictMatches.Count > 1)
                Debug.Log($"[Presentation] {strictMatches.Count} avatars share (team '{_teamId}', character '{characterId}'): " +
                    string.Join(", ", strictMatches.Select(a => $"{a.name}@{a.transform.position}")) +
                    " — turns play on the instance nearest the presenter.");
            // Candidates are keyed by Unity instance id so the id TryFind returns maps back into
            // the ordered list.
            if (Miveno.Chatbots.Team.Core.TurnRouter.TryFind(
                    teamMembers.Select(a => new Miveno.Chatbots.Team.Core.TurnRouter.Candidate { Key = a.GetInstanceID(), TeamId = a.GetTeamId(), CharacterId = a.GetCharacterId() }),
                    _teamId, characterId, out int bestId))
                return teamMembers.FirstOrDefault(a => a.GetInstanceID() == bestId);
            // Looser match ignoring the team, still among team members and in routing order; the
            // mismatch is logged.
            var byChar = teamMembers.FirstOrDefault(a => a.GetCharacterId() == characterId);
            if (byChar != null)
            {
                Debug.LogWarning($"[Presentation] Avatar for '{characterId}' matched by characterId only (client team '{_teamId}' vs avatar team '{byChar.GetTeamId()}').");
                return byChar;
            }
            // Find ANY avatar that carries this characterId, even outside a team.
            var anyByChar = OrderForRouting(Object.FindObjectsOfType<AssetLibraryObject>().Where(a => a.GetCharacterId() == characterId)).FirstOrDefault();
            if (anyByChar != null) return anyByChar;
            Debug.LogWarning($"[Presentation] ResolveAvatar FAILED for characterId '{characterId}' (team '{_teamId}'). " +
                $"Team members visible on this client: {(teamMembers.Count == 0 ? "(none — are the avatar scene objects spawned/active here?)" : string.Join(", ", teamMembers.Select(a => $"{a.name}[team={a.GetTeamId()}, char={a.GetCharacterId()}, netId={a.netId}]")))}");
            return null;
        }

        private static AssetLibraryObject ResolveByNetId(uint avatarNetId)
        {
            // 0 is what BroadcastTurn sends when the presenter had no avatar, so it means no
            // avatar.
            if (avatarNetId == 0) return null;
            // Only objects spawned on this client are found; a late joiner may not have them yet,
            // which is why PlayQueue falls back.
            if (NetworkClient.spawned.TryGetValue(avatarNetId, out var ni) && ni != null)
                return ni.GetComponent<AssetLibraryObject>();
            return null;
        }

        // Deterministic order independent of scene or dictionary enumeration: nearest to the
        // presenting player's position first, netId as the tiebreak; netId only when the
        // presenter isn't spawned here.
        private System.Collections.Generic.List<AssetLibraryObject> OrderForRouting(System.Collections.Generic.IEnumerable<AssetLibraryObject> avatars)
        {
            var presenterPos = PresenterPosition();
            // Sort by squared distance to the presenter, netId breaking ties; without a presenter
            // position, netId alone.
            return presenterPos.HasValue
                ? avatars.OrderBy(a => Vector3.SqrMagnitude(a.transform.position - presenterPos.Value)).ThenBy(a => a.netId).ToList()
                : avatars.OrderBy(a => a.netId).ToList();
        }

        // Presenting player's position from the synced netId. Null when the presenter isn't spawned here.
        private Vector3? PresenterPosition()
        {
            // Prefers the netId stored by HandleBegin, otherwise the session's synced value, for
            // lookups made before the begin event is handled.
            uint id = _presenterNetId != 0 ? _presenterNetId : Session != null ? Session.PresenterNetId : 0;
            return id != 0 && NetworkClient.spawned.TryGetValue(id, out var ni) && ni != null
                ? ni.transform.position : (Vector3?)null;
        }

        private void OnSend()
        {
            // Enter and the send button both reach Submit through here.
            if (inputField == null) return;
            Submit(inputField.text);
        }

        private void Submit(string rawMsg)
        {
            // Ignores input while a reply streams, before the session exists, or on viewers.
            if (_busy || Session == null || !_amPresenter) return;
            string msg = (rawMsg ?? "").Trim();
            if (string.IsNullOrEmpty(msg)) return;
            // Each mode needs its routing target; without it the question is dropped silently.
            if (_kind == PresentationKind.Team && string.IsNullOrEmpty(_teamId)) return;
            if (_kind == PresentationKind.Character && string.IsNullOrEmpty(_characterId)) return;
            // Set before the stream starts; cleared by the stream's completion or error callback,
            // or by HandleEnd.
            _busy = true;
            if (sendButton != null) sendButton.interactable = false;
            if (inputField != null) inputField.text = "";

            // The question is synced first, so every client shows it before any answer turn.
            Session.SendUserPrompt(MyDisplayName(), msg);

            // Snapshot tying this question's callbacks to the current session.
            int gen = _streamGen;
            if (_kind == PresentationKind.Character)
                StartCharacterStream(msg, gen);
            else
                StartTeamStream(msg, gen);
        }

        // Mask team: one routing question → KI-Management answer, replayed per-character
        // with locally synthesized audio broadcast to every client.
        private void StartTeamStream(string msg, int gen)
        {
            // The first two callbacks are ignored; each event reaching the third becomes one
            // broadcast turn, in arrival order with increasing turn ids.
            KITeamClient.Instance.SendTeamQueryStreaming(
                _teamId, _sessionId, msg,
                _ => { },
                _ => { },
                e =>
                {
                    if (gen != _streamGen) return;
                    // A missing full text becomes an empty turn, for which BroadcastTurn expects
                    // no audio.
                    string fullText = !string.IsNullOrEmpty(e.full_text) ? e.full_text : "";
                    BroadcastTurn(e.character_id, e.name, fullText);
                },
                _ =>
                {
                    // Completion only unlocks sending; all turns were already broadcast from the
                    // per-event callback.
                    if (gen != _streamGen) return; // ended/restarted session
                    _busy = false;
                    if (sendButton != null) sendButton.interactable = true;
                },
                err =>
                {
                    if (gen != _streamGen) return;
                    _busy = false;
                    if (sendButton != null) sendButton.interactable = true;
                    Debug.LogError("[Presentation] Stream error: " + err);
                });
        }

        // Avatar panel: a full agent answer, streamed through the regular KIAssistant path
        // (per-character chat session). The complete text is broadcast as ONE turn once
        // streaming finishes — one voice, one mouth-sync.
        private void StartCharacterStream(string msg, int gen)
        {
            // Only the completion callback broadcasts, so the whole answer becomes a single turn.
            KIAssistentClient.Instance.SendMessageStreaming(
                _characterId, msg, _sessionId,
                _ => { },
                (full, _usage, issuedSessionId) =>
                {
                    if (gen != _streamGen) return; // ended/restarted session
                    // Adopting the returned session id keeps follow-up questions in the same
                    // conversation.
                    if (!string.IsNullOrEmpty(issuedSessionId)) _sessionId = issuedSessionId;
                    // Prefers the local avatar's display name; without an avatar the
                    // presenter-picked title is used.
                    string speaker = ResolveAvatar(_characterId)?.DisplayName ?? _characterTitle;
                    BroadcastTurn(_characterId, speaker, full ?? "");
                    _busy = false;
                    if (sendButton != null) sendButton.interactable = true;
                },
                err =>
                {
                    if (gen != _streamGen) return;
                    _busy = false;
                    if (sendButton != null) sendButton.interactable = true;
                    Debug.LogError("[Presentation] Stream error: " + err);
                });
        }

        /// <summary>
        /// Panel opened while NO session runs → become that session's presenter
        /// (server-validated as usual) and send the triggering prompt as turn one.
        /// Already presenting this team → plain send; another session running → rejected.
        /// </summary>
        public void AskTeamAsPresenter(string teamId, string title, string prompt)
        {
            // A missing session, team id or prompt makes this a silent no-op.
            if (Session == null || string.IsNullOrEmpty(teamId) || string.IsNullOrEmpty(prompt)) return;
            // The presenter of a session for this same team just sends; the check compares the
            // team id only.
            if (Session.IsActive && _amPresenter && _teamId == teamId)
            { Submit(prompt); return; } // already presenting this team → normal send path
            if (Session.IsActive) { HandleRejected("Es läuft bereits eine Präsentation"); return; }
            // Held until HandleBegin confirms the session, then sent as its first question.
            _pendingPrompt = prompt;
            BeginAsPresenterTeam(teamId, title);
        }

        public void AskCharacterAsPresenter(string characterId, string title, string prompt)
        {
            if (Session == null || string.IsNullOrEmpty(characterId) || string.IsNullOrEmpty(prompt)) return;
            // Sends directly only when this client already presents this exact character in
            // Character mode.
            if (Session.IsActive && _amPresenter && _kind == PresentationKind.Character && _characterId == characterId)
            { Submit(prompt); return; }
            if (Session.IsActive) { HandleRejected("Es läuft bereits eine Präsentation"); return; }
            _pendingPrompt = prompt;
            BeginAsPresenterCharacter(characterId, title);
        }

        // Synthesize the per-character voice clip to bytes once; ship text + optional
        // mp3. Audio is only produced when the avatar exists HERE and TTS is configured.
        private void BroadcastTurn(string characterId, string speaker, string rawText)
        {
            // Pre-increment, so turn ids of a session run 1, 2, 3 in broadcast order.
            int id = ++_turnId;
            var avatar = ResolveAvatar(characterId);
            var configuration = avatar != null ? avatar.GetComponent<AvatarConfiguration>() : null;
            string voice = configuration != null ? configuration.openAiVoiceId : null;
            // Both voice ids go to the TTS call; without a configuration both are null.
            string elVoice = configuration != null ? configuration.GetElevenLabsVoiceId() : null;
            string clean = Regex.Replace(rawText ?? "", @"\[(.*?)\]", "").Trim();
            // Audio is expected only with a local avatar, non-empty spoken text and a configured
            // TTS service; otherwise viewers reveal the text without waiting.
            bool expectAudio = avatar != null && !string.IsNullOrEmpty(clean) && TtsService.Instance.IsConfigured();
            // Text goes out before audio so every client queues the turn and starts its bounded
            // wait.
            Session.SendTurnText(id, characterId, speaker, rawText, expectAudio, avatar != null ? avatar.netId : (uint)0);
            if (!expectAudio) return;
            int gen = _streamGen;
            TtsService.Instance.GenerateSpeechWithBytes(
                clean, elVoice, voice,
                (clip, bytes) => { if (gen == _streamGen) Session.SendTurnAudio(id, bytes); },
                err =>
                {
                    if (gen != _streamGen) return; // session already ended — nothing to fall back to
                    Debug.LogWarning($"[Presentation] TTS bytes failed: {err}");
                    // Marks the turn failed on all clients so their wait ends at once.
                    Session.SendTurnAudioFailed(id); // viewers fall back without the broadcast clip
                });
        }

        // ---------------- close ----------------

        public void Close()
        {
            // The presenter ends the session for everyone and cleanup arrives via the end event; a
            // viewer only hides the panel, and its playback queue and avatar speech keep running.
            if (_amPresenter) { Session.End(); return; }
            // Viewers never end the session; they only hide their local panel.
            if (panelRoot != null) panelRoot.SetActive(false);
        }
    }
}
