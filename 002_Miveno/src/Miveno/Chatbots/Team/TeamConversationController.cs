using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Miveno.Chatbots.Team.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Miveno.Chatbots.Team
{
    /// <summary>
    /// Multi-AI team chat panel.
    ///
    /// <para>Opening a team creates a session, shows the panel and loads the team's name, workflow and
    /// ordered members. Each send streams per-speaker turns; every finished turn is queued and played
    /// back in order: the matching placed avatar speaks it (caption revealed in the transcript), or,
    /// when no avatar matches, the text is shown as-is.</para>
    ///
    /// <para>The panel gets its own override-sorting Canvas (sortingOrder 30000) and a GraphicRaycaster
    /// when shown. While the input field is focused, player movement and hotkeys are blocked.</para>
    /// </summary>
    public class TeamConversationController : MonoBehaviour
    {
        public static TeamConversationController Instance { get; private set; }

        [Header("UI (wired in editor)")]
        [SerializeField] private GameObject panelRoot;
        [SerializeField] private TMP_InputField inputField;
        [SerializeField] private Button sendButton;
        [SerializeField] private Button closeButton;
        [SerializeField] private RectTransform contentArea;
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private GameObject chatMessagePrefab;
        [SerializeField] private Miveno.Chatbots.UI.ChatTranscriptView transcript;

        [Header("Client selection")]
        [SerializeField] private bool useReplayClient;
        private ReplayKITeamClient _replay;

        /// <summary>
        /// With useReplayClient set, the replay client is found or added lazily on first use;
        /// otherwise the KITeamClient singleton is used and may be null if none exists.
        /// </summary>
        private IKITeamClient Client => useReplayClient ? ReplayClientOrSelf() : (IKITeamClient)KITeamClient.Instance;

        private ReplayKITeamClient ReplayClientOrSelf()
        {
            if (_replay == null)
                _replay = FindObjectOfType<ReplayKITeamClient>() ?? gameObject.AddComponent<ReplayKITeamClient>();
            return _replay;
        }

        // Session / team state.
        private string _activeTeamId;
        private string _sessionId;
        private TeamInfo _teamInfo;          // ordered roster of the active team
        private bool _busy;
        private readonly Queue<TeamSSEEvent> _turnQueue = new Queue<TeamSSEEvent>();
        private readonly Dictionary<string, string> _turnText = new Dictionary<string, string>();
        private bool _playing;
        private bool _streamDone;

        // Bubble and caption of the turn that is currently playing.
        private ChatbotMessage _currentBubble;
        private TMP_Text _currentCaption;

        private void Awake()
        {
            // A second instance destroys its whole GameObject and returns before hiding the panel,
            // so only the first instance's panel state is touched.
            if (Instance == null) Instance = this; else { Destroy(gameObject); return; }
            // The panel starts hidden; OpenTeam is the only place that shows it and adds the
            // topmost canvas.
            if (panelRoot != null) panelRoot.SetActive(false);
        }

        private void Start()
        {
            if (sendButton != null) sendButton.onClick.AddListener(OnSend);
            if (closeButton != null) closeButton.onClick.AddListener(Close);
            if (scrollRect == null && contentArea != null)
                scrollRect = contentArea.GetComponentInParent<ScrollRect>(true);
            if (transcript != null)
                transcript.Configure(contentArea, scrollRect, chatMessagePrefab);

            if (inputField != null)
            {
                // Multi Line Submit: text wraps, Enter submits through OnSubmitInput.
                inputField.lineType = TMP_InputField.LineType.MultiLineSubmit;
                inputField.onSubmit.AddListener(OnSubmitInput);
            }
        }

        private void OnSubmitInput(string _)
        {
            OnSend();
            // Keep typing: give the focus back to the input field after submitting.
            if (inputField != null) inputField.ActivateInputField();
        }

        private void Update()
        {
            // The lock follows input focus every frame while the panel is open; SetTypingLock
            // ignores repeats, so this only acts on focus changes.
            if (panelRoot != null && panelRoot.activeSelf)
                SetTypingLock(inputField != null && inputField.isFocused);

            // Scrolling is skipped without a ScrollRect, even though the typing lock above still
            // runs.
            if (scrollRect == null || panelRoot == null || !panelRoot.activeSelf) return;

            // Scrolling is handled by the transcript view.
            if (transcript != null)
                transcript.TickScroll();
        }

        /// <summary>True while the team chat panel is shown.</summary>
        public bool IsPanelOpen => panelRoot != null && panelRoot.activeSelf;

        /// <summary>Id of the team that was opened last.</summary>
        public string ActiveTeamId => _activeTeamId;

        /// <summary>
        /// Make sure the team chat panel draws on top of other canvases: give it an override-sorting
        /// Canvas with a high <see cref="Canvas.sortingOrder"/> and a GraphicRaycaster for input.
        /// </summary>
        private static void EnsureTopmostCanvas(GameObject root)
        {
            var canvas = root.GetComponent<Canvas>();
            if (canvas == null) canvas = root.AddComponent<Canvas>();
            canvas.overrideSorting = true;
            // Override sorting with order 30000 puts this canvas above canvases with lower orders
            // regardless of hierarchy; the raycaster is needed because a nested override canvas
            // does not receive clicks through its parent's raycaster.
            canvas.sortingOrder = 30000;
            if (root.GetComponent<GraphicRaycaster>() == null)
                root.AddComponent<GraphicRaycaster>();
        }

        /// <summary>
        /// Open the team chat for a team id. Generates a team session, shows the panel, and fetches the
        /// team name + ordered roster so the transcript can greet by team.
        /// </summary>
        public void OpenTeam(string teamId)
        {
            if (string.IsNullOrEmpty(teamId)) return;
            _activeTeamId = teamId;
            // Every open starts a new session id, so reopening the same team does not continue the
            // earlier server-side conversation.
            _sessionId = Client.GenerateSessionId();
            if (panelRoot != null)
            {
                panelRoot.SetActive(true);
                EnsureTopmostCanvas(panelRoot);
            }
            
            // The ordinary text chat is suppressed while this panel is open; Close and OnDisable
            // undo it.
            _Miveno.Scripts.UI.TextChatManager.Suppress(true);

            Client.GetTeamInfo(teamId,
                info =>
                {
                    _teamInfo = info;
                    // This callback assumes info and info.members are non-null; a null roster
                    // would throw here.
                    transcript.AddInfoBubble($"Team \"{info.name}\" ({info.workflow}) bereit. {info.members.Count} Assistenten.");
                },
                err =>
                {
                    // On an auth error drop the stale token and prompt for a fresh one, then retry.
                    if (!TryRepromptForInvalidToken(err, () => OpenTeam(teamId)))
                        transcript.AddInfoBubble("Team konnte nicht geladen werden: " + err);
                });
        }

        /// <summary>
        /// If the error looks like an authentication failure, clear the stored token and ask the player
        /// for a new one (running <paramref name="retry"/> afterwards). Returns false otherwise.
        /// </summary>
        private bool TryRepromptForInvalidToken(string err, Action retry)
        {
            string e = string.IsNullOrEmpty(err) ? "" : err.ToLowerInvariant();
            // Matching is case-insensitive: an HTTP 401 answer ("HTTP 401: body"), or an error text
            // containing "invalid api key", "unauthorized" or "forbidden", counts as an auth failure.
            bool looksAuthy = e.Contains("invalid api key")
                            || e.StartsWith("http 401") || e.Contains("unauthorized") || e.Contains("forbidden");
            if (!looksAuthy) return false;
            // The token is cleared even when no prompt UI exists, in which case false is returned
            // and the caller shows the raw error.
            PlayerTokenStore.Default.Clear();
            var prompt = BearerTokenPromptUI.Instance;
            if (prompt == null) return false;
            transcript.AddInfoBubble("Dein KI-Assistenten-Token ist nicht mehr gültig. Bitte gib einen neuen ein.");
            prompt.PromptReentryForTeam(_activeTeamId, "Dein KI-Assistenten-Token ist nicht mehr gültig. Bitte gib einen neuen ein.", retry);
            return true;
        }

        /// <summary>Close the team chat panel and release the typing lock.</summary>
        public void Close()
        {
            if (panelRoot != null)
                panelRoot.SetActive(false);

            _Miveno.Scripts.UI.TextChatManager.Suppress(false);
            SetTypingLock(false);
        }

        private void OnDisable() { SetTypingLock(false); _Miveno.Scripts.UI.TextChatManager.Suppress(false); }

        private bool _typingLocked;

        private void SetTypingLock(bool locked)
        {
            // Re-applying the same state is a no-op, so movement, hotkeys and the banner are only
            // toggled on a real change.
            if (_typingLocked == locked) return;
            _typingLocked = locked;

            if (SimplePlayerMovement.Instance != null)
                SimplePlayerMovement.Instance.BlockAllInput(locked);
            if (_Miveno.Scripts.HotkeyController.Instance != null)
                _Miveno.Scripts.HotkeyController.Instance.BlockHotkeys(locked);

            if (locked) _Miveno.Scripts.UI.MovementLockBanner.Show(ResolveChatBox());
            else _Miveno.Scripts.UI.MovementLockBanner.Hide();
        }

        private RectTransform ResolveChatBox()
        {
            if (panelRoot == null) return null;
            // The "Background" child is the visible chat-box; fall back to the panel root itself.
            var bg = panelRoot.transform.Find("Background") as RectTransform;
            return bg != null ? bg : panelRoot.transform as RectTransform;
        }

        private void OnSend()
        {
            if (inputField == null) return;
            Submit(inputField.text);
        }

        private void Submit(string rawMsg)
        {
            // Only one query at a time: _busy stays set until the stream has finished and every
            // queued turn has played, see TryFinish.
            if (_busy) return;
            string msg = (rawMsg ?? "").Trim();
            // Empty or whitespace-only input, or no opened team, sends nothing and leaves the
            // input text in place.
            if (string.IsNullOrEmpty(msg) || string.IsNullOrEmpty(_activeTeamId)) return;

            _busy = true;
            _streamDone = false;
            if (sendButton != null) sendButton.interactable = false;

            transcript.AddUserBubble(msg, "Du");
            if (inputField != null) inputField.text = "";

            // Fresh per-turn text accumulator; reset per speaker on turn_start.
            _turnText.Clear();

            Client.SendTeamQueryStreaming(_activeTeamId, _sessionId, msg,
                onTurnStart: e =>
                {
                    _turnText[e.character_id] = "";
                },
                onTurnChunk: e =>
                {
                    // Tokens can arrive without a preceding turn_start; the entry is created on
                    // demand so += does not throw.
                    if (!_turnText.ContainsKey(e.character_id)) _turnText[e.character_id] = "";
                    _turnText[e.character_id] += e.text;
                },
                onTurnEnd: e =>
                {
                    // Fall back to the accumulated tokens when full_text is missing.
                    string text = !string.IsNullOrEmpty(e.full_text)
                        ? e.full_text
                        : (_turnText.TryGetValue(e.character_id, out var acc) ? acc : "");
                    // Only finished turns are queued; playback starts only if no coroutine is
                    // already draining the queue, so turns play strictly in arrival order.
                    _turnQueue.Enqueue(new TeamSSEEvent { type = "turn_end", character_id = e.character_id, name = e.name, full_text = text });
                    if (!_playing) StartCoroutine(PlayQueue());
                },
                onAllDone: _ =>
                {
                    // Done only marks the stream; the button is re-enabled once the queue has also
                    // drained.
                    _streamDone = true;
                    TryFinish();
                },
                onError: err =>
                {
                    _streamDone = true;
                    // A null retry means the question is not resent after a new token is entered.
                    if (!TryRepromptForInvalidToken(err, null))
                        transcript.AddInfoBubble("Fehler: " + err);
                    TryFinish();
                });
        }

        /// <summary>
        /// Scripted team question — opens the team if it isn't already open and sends
        /// <paramref name="prompt"/> as the user.
        /// </summary>
        public void AskTeam(string teamId, string prompt)
        {
            if (string.IsNullOrEmpty(teamId) || string.IsNullOrEmpty(prompt)) return;
            // A different team or a closed panel reopens, which starts a new session before the
            // prompt is sent.
            if (_activeTeamId != teamId || panelRoot == null || !panelRoot.activeSelf)
                OpenTeam(teamId);
            // If another query is still running, Submit ignores this prompt.
            Submit(prompt);
        }

        private IEnumerator PlayQueue()
        {
            // _playing guards against a second PlayQueue; turns enqueued during playback are
            // picked up by this same loop.
            _playing = true;
            while (_turnQueue.Count > 0)
            {
                TeamSSEEvent turn = _turnQueue.Dequeue();
                string speakerName = ResolveSpeakerName(turn);

                // Bubble for this turn; use the TMP returned by AddAiBubble for the caption.
                TMP_Text captionText = transcript.AddAiBubble(speakerName);
                _currentCaption = captionText;
                // The bubble is found by walking up from the caption; it is null when AddAiBubble
                // returns no text.
                _currentBubble = captionText != null ? captionText.GetComponentInParent<ChatbotMessage>() : null;

                // Resolve this speaker's placed avatar and let it speak the turn.
                var avatar = ResolveAvatar(turn.character_id);
                if (avatar != null)
                {
                    var speech = avatar.GetComponent<AvatarSpeechPlayer>();
                    // Avatars placed without a speech player get one added on the fly.
                    if (speech == null) speech = avatar.gameObject.AddComponent<AvatarSpeechPlayer>();
                    FocusCameraOn(avatar.transform);

                    bool done = false;
                    // Notify the transcript whenever the revealed caption text changes.
                    string lastCaptionText = _currentCaption != null ? _currentCaption.text : null;
                    if (transcript != null)
                        transcript.BeginReveal(captionText);

                    speech.Speak(turn.full_text, captionText, () => done = true);
                    // The coroutine waits for the speech callback, or for the line to be stopped
                    // (a stopped line never calls it).
                    while (!done && speech.IsSpeaking)
                    {
                        // Caption changes are detected by polling each frame, comparing to the
                        // last seen text.
                        if (_currentCaption != null && !string.Equals(_currentCaption.text, lastCaptionText))
                        {
                            lastCaptionText = _currentCaption.text;
                            transcript.NotifyStreamingCaptionChanged(_currentBubble, _currentCaption);
                        }
                        yield return null;
                    }

                    if (transcript != null)
                        transcript.EndReveal();
                }
                else
                {
                    // No matching placed avatar for this roster member — show it as text and log it
                    // as an error, since there is no speech and no lip-sync either.
                    if (captionText != null)
                        captionText.text = turn.full_text;
                    Debug.LogError($"[TeamConversation] No placed avatar matches team '{_activeTeamId}' + character_id '{turn.character_id}' (speaker '{speakerName}'). Playing text only — no speech, no animation. Check that avatar's AssetLibraryObject.characterId is a member of its teamId's roster.");
                    // Text-only turns stay on screen for length/15 seconds, at least one second: a
                    // 90-character turn waits 6 s, a 10-character one 1 s.
                    yield return new WaitForSeconds(Mathf.Max(1f, turn.full_text.Length / 15f));
                }
            }

            _playing = false;
            // Covers the case where the stream finished before the last turn finished playing.
            TryFinish();
        }

        private void TryFinish()
        {
            // All three must hold: stream ended, no playback running, nothing queued; otherwise a
            // late turn could be cut off by re-enabling send.
            if (_streamDone && !_playing && _turnQueue.Count == 0)
            {
                _busy = false;
                if (sendButton != null) sendButton.interactable = true;
            }
        }

        /// <summary>Speaker label for a turn: prefer the event's own name, else the roster name for that id.</summary>
        private string ResolveSpeakerName(TeamSSEEvent turn)
        {
            if (!string.IsNullOrEmpty(turn.name)) return turn.name;
            var member = _teamInfo?.members?.FirstOrDefault(x => x.character_id == turn.character_id);
            // Falls back to the roster name, then to the fixed label "Assistant" when the id is
            // not on the roster or no roster has loaded.
            return member != null ? member.name : "Assistant";
        }

        /// <summary>
        /// Find the placed AssetLibraryObject for the active team + roster character_id via
        /// <see cref="TurnRouter"/>.
        /// </summary>
        private _Miveno.Scripts.AssetLibrary.AssetLibraryObject ResolveAvatar(string characterId)
        {
            var hits = FindObjectsOfType<_Miveno.Scripts.AssetLibrary.AssetLibraryObject>();
            // Candidates are keyed by instance id, then mapped back to the scene object; only
            // team-member objects are considered.
            if (!TurnRouter.TryFind(
                    hits.Where(a => a.IsTeamMember()).Select(a => new TurnRouter.Candidate
                    {
                        Key = a.GetInstanceID(),
                        TeamId = a.GetTeamId(),
                        CharacterId = a.GetCharacterId()
                    }),
                    _activeTeamId, characterId, out int key))
                return null;
            return hits.FirstOrDefault(a => a.GetInstanceID() == key);
        }

        /// <summary>
        /// Zoom the camera in and turn it (yaw only) towards the speaking avatar.
        /// </summary>
        private void FocusCameraOn(Transform t)
        {
            if (t == null || SimplePlayerMovement.Instance == null || SimplePlayerMovement.Instance.CameraRig == null)
                return;

            SimplePlayerMovement.Instance.CameraRig.SetZoomLevel(1f);
            var playerPos = SimplePlayerMovement.Instance.transform.position;
            var dir = t.position - playerPos;
            // Height is dropped so the camera only yaws; a vertical offset would otherwise tilt
            // the look rotation.
            dir.y = 0;
            // Skips near-zero directions, where LookRotation has no defined heading, such as when
            // the avatar stands at the player position.
            if (dir.sqrMagnitude > 0.001f)
            {
                var look = Quaternion.LookRotation(dir);
                SimplePlayerMovement.Instance.CameraRig.ForceRotation(look.eulerAngles.y);
            }
        }
    }
}
