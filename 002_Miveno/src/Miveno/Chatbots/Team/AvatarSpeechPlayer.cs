/*
 * Speaks one avatar line: strips bracketed tags out of the text, gets a clip (the one passed in,
 * or one generated by TtsService while a placeholder shows), then plays the audio, fires animator
 * triggers and typewrites the caption over one shared duration, and finally clears IsSpeaking and
 * invokes the callback. Speak only starts SpeakRoutine, which starts PlayAnimations and Typewrite
 * as sibling coroutines on this component, so StopAllCoroutines in StopSpeaking halts all of them
 * together. The AudioSource is looked up lazily and cached in _source, which PlayClip and
 * StopSpeaking share.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using _Miveno.Scripts.Chatbots.Tts;
using TMPro;
using UnityEngine;

namespace Miveno.Chatbots.Team
{
    /// <summary>
    /// Plays an avatar's line through the TTS service, fires its embedded [animation] tags,
    /// and typewrites the text into its chat bubble until the clip ends.
    /// </summary>
    [RequireComponent(typeof(AvatarConfiguration))]
    public class AvatarSpeechPlayer : MonoBehaviour
    {
        /// <summary>
        /// Null until StopSpeaking or PlayClip finds one; PlayClip adds a source if the object has
        /// none.
        /// </summary>
        private AudioSource _source;

        /// <summary>
        /// True from the moment SpeakRoutine starts, TTS wait included, until its duration has
        /// elapsed or StopSpeaking runs.
        /// </summary>
        public bool IsSpeaking { get; private set; }

        /// <param name="caption">Text component to type the line into (may be null).</param>
        public void Speak(string rawText, TMP_Text caption, Action onDone)
        {
            Speak(rawText, caption, null, onDone);
        }

        /// <summary>Same as Speak, but plays an already-generated clip (no TTS round trip).</summary>
        public void Speak(string rawText, TMP_Text caption, AudioClip providedClip, Action onDone)
        {
            StartCoroutine(SpeakRoutine(rawText, caption, providedClip, onDone));
        }

        /// <summary>Stop any line in progress.</summary>
        public void StopSpeaking()
        {
            // This ends SpeakRoutine before it reaches onDone, so a stopped line never reports
            // completion to its caller.
            StopAllCoroutines();
            if (_source == null)
                _source = GetComponent<AudioSource>();
            if (_source != null)
            {
                _source.Stop();
                _source.clip = null;
            }
            IsSpeaking = false;
        }

        private void OnDisable()
        {
            // Disabling the component ends the line, audio included, and resets IsSpeaking.
            StopSpeaking();
        }

        private IEnumerator SpeakRoutine(string rawText, TMP_Text caption, AudioClip providedClip, Action onDone)
        {
            IsSpeaking = true;
            if (string.IsNullOrEmpty(rawText))
                rawText = string.Empty;
            rawText = rawText.TrimStart();

            // Split [...] animation tags out of the spoken text
            var animTags = new System.Collections.Generic.List<(string Key, int Pos)>();
            int removedLen = 0;
            // Each tag's position is its index in the text with all earlier tags already removed.
            // Example: in "Hi [wave] there [nod]", [wave] is at 3 and gives pos 3, then removedLen
            // becomes 6, so [nod] at 16 gives pos 10, which is its index once "[wave]" is gone.
            foreach (Match m in Regex.Matches(rawText, @"\[(.*?)\]"))
            {
                int pos = Mathf.Max(0, m.Index - removedLen);
                animTags.Add((m.Groups[1].Value, pos));
                removedLen += m.Length;
            }
            // The pattern is non-greedy, so "[a] x [b]" gives two tags rather than one spanning
            // both.
            string cleanText = Regex.Replace(rawText, @"\[(.*?)\]", "").Trim();

            var configuration = GetComponent<AvatarConfiguration>();
            string openAiVoiceId = configuration != null ? configuration.openAiVoiceId : null;
            string elevenLabsVoiceId = configuration != null ? configuration.GetElevenLabsVoiceId() : null;

            AudioClip clip = providedClip;
            // TTS runs only when no clip was supplied and the service is configured; otherwise
            // clip stays null and the length-based duration below applies.
            if (clip == null && TtsService.Instance.IsConfigured())
            {
                // Show a placeholder while the TTS round trip runs.
                if (caption != null)
                    caption.text = "<i>...</i>";

                // Both callbacks set the flag, so the wait ends on success or error; after an
                // error clip stays null.
                bool ttsFinished = false;
                TtsService.Instance.GenerateSpeechWithBytes(cleanText, elevenLabsVoiceId, openAiVoiceId,
                    (generatedClip, _) =>
                    {
                        clip = generatedClip;
                        ttsFinished = true;
                    },
                    err =>
                    {
                        Debug.LogError($"[AvatarSpeechPlayer] TTS error: {err}");
                        ttsFinished = true;
                    });
                while (!ttsFinished)
                    yield return null;
            }

            // Without a clip the line lasts one second per 15 characters, at least 1 s: 45
            // characters give 3 s, 10 characters give 1 s.
            float duration = clip != null ? clip.length : Mathf.Max(1f, cleanText.Length / 15f);

            StartCoroutine(PlayAnimations(animTags, duration, cleanText.Length));

            if (clip != null)
            {
                PlayClip(clip);
                if (caption != null)
                    StartCoroutine(Typewrite(caption, cleanText, duration));
            }
            else if (caption != null)
            {
                StartCoroutine(Typewrite(caption, cleanText, duration));
            }

            // onDone fires when the computed duration has passed, not on an audio-finished event.
            yield return new WaitForSeconds(duration);
            IsSpeaking = false;
            onDone?.Invoke();
        }

        private IEnumerator PlayAnimations(System.Collections.Generic.List<(string Key, int Pos)> tags, float totalDuration, int totalLen)
        {
            var animConfig = GetComponent<AvatarAnimationConfiguration>();
            if (animConfig == null)
                yield break;

            var animator = animConfig.GetAnimator();
            if (animator == null)
                animator = GetComponent<Animator>();
            if (animator == null)
                yield break;

            var triggers = new System.Collections.Generic.List<(string Trigger, int Pos)>();
            // Tags whose key matches no configured animation (compared case-insensitively) are
            // dropped; the first matching entry wins.
            foreach (var (key, pos) in tags)
            {
                foreach (var kvp in animConfig.Animations)
                {
                    if (string.Equals(kvp.Key, key, StringComparison.OrdinalIgnoreCase))
                    {
                        triggers.Add((kvp.Value, pos));
                        break;
                    }
                }
            }

            if (triggers.Count == 0)
            {
                // No animation tags in the line: fire the 'Reden' (talk) trigger — else
                // the first configured trigger — repeatedly through the line, roughly
                // every three seconds (one to six times).
                string talkTrigger = ResolveDefaultTalkTrigger(animConfig);
                if (string.IsNullOrEmpty(talkTrigger))
                    yield break;
                // Example: 10 s gives round(3.33) = 3 shots, one every 3.33 s; 20 s gives 7,
                // clamped to 6; 1 s gives 0, clamped to 1.
                int shots = totalDuration > 0f
                    ? Mathf.Clamp(Mathf.RoundToInt(totalDuration / 3f), 1, 6)
                    : 1;
                for (int s = 0; s < shots; s++)
                {
                    animator.SetTrigger(talkTrigger);
                    yield return new WaitForSeconds(totalDuration / shots);
                }
                yield break;
            }

            float start = Time.time;
            foreach (var (trigger, pos) in triggers)
            {
                // A trigger fires at its character position's share of the duration: pos 10 in a
                // 40-character line over 8 s fires at 2 s. The wait is measured from start, so
                // delays don't pile up, and triggers already overdue fire at once.
                float target = totalLen > 0 ? ((float)pos / totalLen) * totalDuration : 0f;
                float wait = target - (Time.time - start);
                if (wait > 0f)
                    yield return new WaitForSeconds(wait);
                animator.SetTrigger(trigger);
            }
        }

        /// <summary>
        /// Untagged-line fallback trigger: the avatar's 'Reden' (talk) trigger when it has one,
        /// otherwise the first configured trigger.
        /// </summary>
        private string ResolveDefaultTalkTrigger(AvatarAnimationConfiguration animConfig)
        {
            foreach (var kvp in animConfig.Animations)
            {
                if (string.Equals(kvp.Key, "Reden", StringComparison.OrdinalIgnoreCase))
                    return kvp.Value;
            }
            // Returns the first entry in the enumeration order of Animations, or null when there
            // are none.
            foreach (var kvp in animConfig.Animations)
                return kvp.Value;   // first configured one
            return null;
        }

        private IEnumerator Typewrite(TMP_Text target, string fullText, float duration)
        {
            if (target == null)
                yield break;
            target.text = fullText;
            // The full text is set once and revealed through maxVisibleCharacters: 60 characters
            // over 4 s show 30 at the 2 s mark.
            target.maxVisibleCharacters = 0;
            float start = Time.time;
            int total = fullText.Length;
            while (Time.time - start < duration)
            {
                // The caption can be destroyed mid-line; Unity's null check catches that.
                if (target == null)
                    yield break;
                float t = Mathf.Clamp01((Time.time - start) / duration);
                target.maxVisibleCharacters = Mathf.FloorToInt(t * total);
                yield return null;
            }
            // The loop can exit before t reaches 1, so this ensures every character ends up
            // visible.
            if (target != null)
                target.maxVisibleCharacters = total;
        }

        private void PlayClip(AudioClip clip)
        {
            if (_source == null)
                _source = GetComponent<AudioSource>();
            if (_source == null)
                _source = gameObject.AddComponent<AudioSource>();

            _source.playOnAwake = false;
            // Fully 3D, so loudness depends on the distance between the avatar and the listener.
            _source.spatialBlend = 1f;
            // Apply the shared room audio roll-off.
            _Miveno.Scripts.VoiceChat.RoomAudioRange.Apply(_source);
            _source.clip = clip;
            _source.Play();
        }
    }
}
