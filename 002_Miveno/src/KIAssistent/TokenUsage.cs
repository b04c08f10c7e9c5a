using System;

namespace KIAssistent
{
    /// <summary>Token usage of one KI-Assistent reply, as the chat API reports it.</summary>
    [Serializable]
    public class TokenUsage
    {
        public string provider;
        public long input_tokens;
        public long output_tokens;
        public long total_tokens;
        public string model;
    }
}
