namespace Miveno.Chatbots.Tts.Core
{
    public enum TtsProvider
    {
        ElevenLabs,
        OpenAi
    }

    /// <summary>
    /// Pure external TTS provider decision logic (no Unity / file-IO deps,
    /// to stay unit-testable in the EditMode test assembly).
    /// </summary>
    public static class TtsProviderSelector
    {
        /// <summary>
        /// Selects the TTS provider. ElevenLabs if a key is configured AND a voice
        /// id resolves; otherwise OpenAi.
        /// </summary>
        public static TtsProvider Choose(bool hasElevenLabsKey, string resolvedElevenVoice)
        {
            // A key alone is not enough, because without a resolved voice id ElevenLabs is never
            // chosen.
            bool elevenReady = hasElevenLabsKey && !string.IsNullOrEmpty(resolvedElevenVoice);
            if (elevenReady) return TtsProvider.ElevenLabs;

            return TtsProvider.OpenAi;
        }

        /// <summary>
        /// Resolves which ElevenLabs voice to use: prefer the character's own voice
        /// id; otherwise the provider's default voice id; otherwise empty (which
        /// makes Choose() pick OpenAi instead).
        /// </summary>
        public static string ResolveElevenVoice(string avatarVoice, string defaultVoice)
        {
            // A character's own voice always wins over the configured default.
            if (!string.IsNullOrEmpty(avatarVoice)) return avatarVoice;
            if (!string.IsNullOrEmpty(defaultVoice)) return defaultVoice;
            return "";
        }

        /// <summary>
        /// Resolves which OpenAI stock voice to use: prefer the character's own Voice,
        /// otherwise the configured default (e.g. "alloy"/"onyx").
        /// </summary>
        public static string ResolveOpenAiVoice(string avatarVoice, string defaultVoice)
        {
            if (!string.IsNullOrEmpty(avatarVoice)) return avatarVoice;
            if (!string.IsNullOrEmpty(defaultVoice)) return defaultVoice;
            // An empty result is passed through as is; nothing here chooses a fallback stock
            // voice.
            return "";
        }
    }
}
