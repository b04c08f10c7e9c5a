using System.Collections.Generic;
using System.Text;

namespace Miveno.Chatbots.Team.Core
{
    /// <summary>
    /// Pure splitter of a reply into TTS-sized chunks so a remote voice can start
    /// speaking on the first sentence while the rest of the reply (or the next team
    /// member's turn) is already being synthesized.
    ///
    /// Rules (kept deliberately simple and total):
    ///  - Prefer sentence boundaries (. ! ? … and newlines), keeping closing
    ///    punctuation/quotes with the closing sentence.
    ///  - Greedily pack whole sentences up to maxLen.
    ///  - A single sentence longer than maxLen is hard-split at whitespace (else at
    ///    maxLen) so no chunk ever exceeds maxLen.
    ///  - A reply at or under maxLen returns as exactly one chunk.
    ///
    /// Pure .NET, no Unity/network - unit-testable in Tests/EditMode.
    /// </summary>
    public static class TtsTextChunker
    {
        public static List<string> Split(string text, int maxLen)
        {
            var result = new List<string>();
            // Null, empty and whitespace-only text all return an empty list, never a list holding
            // one empty chunk.
            if (string.IsNullOrWhiteSpace(text)) return result;

            text = text.Trim();
            // The trimmed text is checked against the limit, so surrounding whitespace does not
            // push a short reply into the split path.
            if (text.Length <= maxLen)
            {
                result.Add(text);
                return result;
            }

            var current = new StringBuilder();
            foreach (var rawSentence in SplitSentences(text))
            {
                // Pieces are packed greedily; for example, with maxLen 10, "Hi. Yo. Hey there."
                // gives "Hi. Yo." and then "Hey there.".
                foreach (var piece in HardSplit(rawSentence, maxLen))
                {
                    // +1 accounts for the space joining this piece to the next.
                    if (current.Length > 0 && current.Length + 1 + piece.Length > maxLen)
                    {
                        result.Add(current.ToString());
                        current.Clear();
                    }
                    if (current.Length > 0) current.Append(' ');
                    current.Append(piece);
                }
            }
            if (current.Length > 0) result.Add(current.ToString());

            return result;
        }

        /// <summary>
        /// Splits on sentence-ending marks followed by whitespace or end of text,
        /// then any trailing closing quote/bracket stays attached to the sentence it
        /// closes. A newline always ends a sentence. The terminator itself (and any
        /// following closers) are kept, so joining the pieces reconstructs the text.
        /// </summary>
        static IEnumerable<string> SplitSentences(string text)
        {
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // The ellipsis character counts as one terminator; three separate dots only break
                // at the last dot, because the earlier ones are followed by a dot.
                bool isTerminator = c == '.' || c == '!' || c == '?' || c == '…' || c == '\n';
                if (!isTerminator) continue;

                // Include any closing quote/bracket that immediately follows.
                int end = i + 1;
                while (end < text.Length && IsClosingMark(text[end])) end++;

                // Only break when followed by whitespace or end of text (avoids
                // splitting "3.14" or mid-token punctuation); a newline always breaks.
                if (c != '\n' && end < text.Length && !char.IsWhiteSpace(text[end])) continue;

                // Require the next non-whitespace char to start a new sentence
                // (uppercase / not lowercase continuation), unless it's a newline.
                if (c != '\n')
                {
                    int j = end;
                    while (j < text.Length && char.IsWhiteSpace(text[j])) j++;
                    // A lowercase letter after the break cancels it, which keeps text like "e.g.
                    // this" together.
                    if (j < text.Length && char.IsLower(text[j])) continue;
                }

                var sentence = text.Substring(start, end - start).Trim();
                if (sentence.Length > 0) yield return sentence;
                start = end;
                // Scanning resumes after the closers that were taken, so a quote is not tested
                // again as the start of a new sentence.
                i = end - 1; // loop will ++
            }

            var tail = text.Substring(start).Trim();
            if (tail.Length > 0) yield return tail;
        }

        static bool IsClosingMark(char c)
        {
            return c == '"' || c == '\'' || c == ')' || c == ']' || c == '“' || c == '”'
                   || c == '«' || c == '»';
        }

        /// <summary>
        /// Yields <paramref name="sentence"/> unchanged if it fits, otherwise slices
        /// it at whitespace (preferred) or exactly at maxLen so every piece is
        /// 1..maxLen chars. Slices are trimmed of leading/trailing whitespace.
        /// </summary>
        static IEnumerable<string> HardSplit(string sentence, int maxLen)
        {
            while (sentence.Length > maxLen)
            {
                // Searching from maxLen - 1 keeps a cut at a space inside the limit; for example,
                // with maxLen 5, "ab cdefg" is cut at 2, giving "ab" and "cdefg".
                int cut = sentence.LastIndexOf(' ', maxLen - 1);
                // A space at index 0 counts as unusable, so the cut falls back to maxLen and the
                // loop always makes progress.
                if (cut <= 0) cut = maxLen; // no usable whitespace: hard cut
                var head = sentence.Substring(0, cut).TrimEnd();
                if (head.Length > 0) yield return head;
                sentence = sentence.Substring(cut).TrimStart();
            }
            if (sentence.Length > 0) yield return sentence;
        }
    }
}
