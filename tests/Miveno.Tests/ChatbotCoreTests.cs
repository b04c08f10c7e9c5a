/*
 * Exercises the chatbot's pure helpers without a scene: text and audio chunking, out-of-order
 * audio reassembly, the saved player token, stream-line and team JSON parsing, turn and marker
 * routing, avatar resolution, TTS provider choice and the growing PCM ring. Each test calls static
 * helpers or a fresh instance directly. The token test is the exception: it uses the shared
 * PlayerTokenStore.Default and first points PlayerPrefs at a new temp file, so it neither reads
 * nor overwrites another test's prefs.
 */
using System.Collections.Generic;
using System.IO;
using Miveno.Chatbots.Team.Core;
using Miveno.Chatbots.Tts.Core;
using UnityEngine;
using Xunit;

namespace Miveno.Tests
{
    /// <summary>The pure chatbot core: chunking, parsing, routing, token store, PCM ring.</summary>
    public class ChatbotCoreTests
    {
        [Fact]
        public void TtsChunkerPacksSentencesAndBreaksAtNewlines()
        {
            // With a limit of 10, "Hi. Yo." (7 characters) is one chunk, because adding " Hey
            // there." would pass the limit. Sentences are packed into a chunk until the next one
            // would overflow it.
            Assert.Equal(new[] { "Hi. Yo.", "Hey there." }, TtsTextChunker.Split("Hi. Yo. Hey there.", 10));
            // Each line becomes its own chunk, and the newline itself is dropped from both.
            Assert.Equal(new[] { "Hallo", "Welt" }, TtsTextChunker.Split("Hallo\nWelt", 8));
            // Text with no sentence end or space is cut hard at the limit, so 8 letters give 5 and
            // then 3.
            Assert.Equal(new[] { "abcde", "fgh" }, TtsTextChunker.Split("abcdefgh", 5));
            // Whitespace-only input yields no chunks at all, not a single empty chunk.
            Assert.Empty(TtsTextChunker.Split("   ", 5));
        }

        [Fact]
        public void AudioIsSplitAndReassembledOutOfOrder()
        {
            var data = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
            // At 4 bytes per part, 10 bytes give parts of 4, 4 and 2, so the last part carries the
            // remainder.
            var parts = AudioChunker.Split(data, 4);
            Assert.Equal(new[] { 4, 4, 2 }, parts.ConvertAll(p => p.Length));

            var reassembler = new AudioReassembler();
            // Add returns true only when a part completes its message. Parts are grouped by the
            // message id (7 here) with a declared count (3), and they may arrive in any order.
            Assert.False(reassembler.Add(7, 2, 3, parts[2]));
            Assert.False(reassembler.Add(7, 0, 3, parts[0]));
            // While any part is still missing, TryTake yields null.
            Assert.Null(reassembler.TryTake(7));
            Assert.True(reassembler.Add(7, 1, 3, parts[1]));
            // The bytes come back in index order whatever the arrival order. Taking removes the
            // message, so a second take is null.
            Assert.Equal(data, reassembler.TryTake(7));
            Assert.Null(reassembler.TryTake(7));
        }

        [Fact]
        public void ReassemblerDropsDuplicateAndOutOfRangeParts()
        {
            var reassembler = new AudioReassembler();
            // Index 3 is out of range for a count of 2, so the part is dropped.
            Assert.False(reassembler.Add(1, 3, 2, new byte[] { 9 }));
            Assert.False(reassembler.Add(1, 0, 2, new byte[] { 1 }));
            // A duplicate index is dropped and the first payload is kept: the result below holds 1
            // at index 0, not 5.
            Assert.False(reassembler.Add(1, 0, 2, new byte[] { 5 }));
            // A later part declaring a larger count cannot index past the first part's count.
            Assert.False(reassembler.Add(1, 4, 5, new byte[] { 7 }));
            // The count of 2 from the first accepted part still rules, so index 1 completes the
            // message.
            Assert.True(reassembler.Add(1, 1, 2, new byte[] { 2 }));
            Assert.Equal(new byte[] { 1, 2 }, reassembler.TryTake(1));
        }

        [Fact]
        public void PlayerTokenIsStoredObfuscatedReadBackAndCleared()
        {
            // A random temp file keeps this test's prefs apart from other tests, and it lets the
            // test check that saving writes the file.
            PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var store = PlayerTokenStore.Default;
            int changes = 0;
            // Save and Clear each raise the event once, which gives the 2 checked below.
            store.OnTokenChanged += () => changes++;

            // Surrounding whitespace is trimmed before the token is kept, as CurrentToken shows.
            store.Save("  kb_sk_abc123 ");
            // The raw stored value must not be empty and must not contain the plain token.
            var stored = PlayerPrefs.GetString("kia_player_token");
            Assert.NotEqual("", stored);
            Assert.DoesNotContain("kb_sk_abc123", stored);
            Assert.Equal("kb_sk_abc123", store.CurrentToken);
            Assert.True(File.Exists(PlayerPrefs.FilePath));

            store.Clear();
            Assert.False(store.HasToken);
            Assert.False(PlayerPrefs.HasKey("kia_player_token"));
            Assert.Equal(2, changes);

            // Leading whitespace is tolerated, but a value without the kb_ prefix is rejected.
            Assert.True(PlayerTokenStore.IsWellFormed(" kb_sk_x"));
            Assert.False(PlayerTokenStore.IsWellFormed("sk_x"));
        }

        [Fact]
        public void TeamStreamLinesAndTeamJsonAreParsed()
        {
            // A "data: " line parses even with a trailing carriage return, and unknown fields such
            // as extra are ignored.
            Assert.True(TeamStreamParser.TryParseEventLine(
                "data: {\"type\":\"turn_start\",\"character_id\":\"c1\",\"round\":2,\"extra\":1}\r", out var evt));
            Assert.Equal("turn_start", evt.type);
            Assert.Equal("c1", evt.character_id);
            Assert.Equal(2, evt.round);

            // Team JSON maps onto the team's name and its member list.
            var team = TeamStreamParser.ParseTeamInfo(
                "{\"team_id\":\"t1\",\"name\":\"Physik\",\"members\":[{\"character_id\":\"a\",\"order\":1}]}");
            Assert.Equal("Physik", team.name);
            Assert.Equal("a", team.members[0].character_id);
        }

        [Fact]
        public void TeamStreamParserRejectsNonEvents()
        {
            // Rejected here are the [DONE] line, malformed JSON, JSON without a type, and comment
            // lines starting with a colon.
            Assert.False(TeamStreamParser.TryParseEventLine("data: [DONE]", out _));
            Assert.False(TeamStreamParser.TryParseEventLine("data: {not json", out _));
            Assert.False(TeamStreamParser.TryParseEventLine("data: {\"text\":\"no type\"}", out _));
            Assert.False(TeamStreamParser.TryParseEventLine(": ping", out _));
            // The prefix must be "data: " with the space; "data:" alone fails.
            Assert.False(TeamStreamParser.TryParseEventLine("data:{\"type\":\"x\"}", out _));
            // Team JSON without a team_id yields null, as does unparsable JSON.
            Assert.Null(TeamStreamParser.ParseTeamInfo("{\"name\":\"no id\"}"));
            Assert.Null(TeamStreamParser.ParseTeamInfo("{broken"));
        }

        [Fact]
        public void TurnRouterPicksTheActiveTeamsSlot()
        {
            var candidates = new[]
            {
                new TurnRouter.Candidate { Key = 1, TeamId = "old", CharacterId = "c" },
                new TurnRouter.Candidate { Key = 2, TeamId = "t", CharacterId = "c" },
            };
            // Both candidates share character c, but only key 2 belongs to the active team t, so
            // key 2 wins.
            Assert.True(TurnRouter.TryFind(candidates, "t", "c", out int key));
            Assert.Equal(2, key);
            // Character ids are matched case-sensitively. An empty team id never matches, and the
            // out key is reset to 0 when nothing is found.
            Assert.False(TurnRouter.TryFind(candidates, "t", "C", out key));
            Assert.False(TurnRouter.TryFind(candidates, "", "c", out key));
            Assert.Equal(0, key);
        }

        [Fact]
        public void MarkersRouteToPresentationTeamSingleOrPicker()
        {
            // Team ids that differ only in case ("T1" and "t1") still route to Presentation here.
            Assert.Equal(MarkerRoute.Presentation, MarkerRouteResolver.Resolve(true, "T1", true, true, "t1", true, "t1", false, false));
            Assert.Equal(MarkerRoute.LocalTeam, MarkerRouteResolver.Resolve(true, "t1", true, false, "t1", true, "T1", true, true));
            Assert.Equal(MarkerRoute.ShowPicker, MarkerRouteResolver.Resolve(true, "t1", false, false, null, false, null, true, true));
            // With the trailing pair "c" and "other" the route is LocalSingle. With "c" and "C"
            // below it is Presentation, so these two strings are matched without regard to case.
            Assert.Equal(MarkerRoute.LocalSingle, MarkerRouteResolver.Resolve(false, null, true, true, null, false, null, true, true, "c", "other"));
            Assert.Equal(MarkerRoute.Presentation, MarkerRouteResolver.Resolve(false, null, true, true, null, false, null, true, true, "c", "C"));
            // With empty strings and every flag but the last false, the route falls back to the
            // picker.
            Assert.Equal(MarkerRoute.ShowPicker, MarkerRouteResolver.Resolve(false, "", false, false, "", false, "", false, true));
        }

        [Fact]
        public void TeamMembersResolveToSceneAvatarsOrTheFallback()
        {
            // The roster holds a null entry and a member with no character_id, next to a known id
            // and an unknown one.
            var roster = new List<TeamMember>
            {
                new TeamMember { character_id = "b" }, null, new TeamMember { character_id = "zz" }, new TeamMember()
            };
            var map = new Dictionary<string, int> { { "b", 4 } };
            // The fallback index is 9. The null entry is skipped, which is why 4 entries give 3
            // results. The unknown "zz" and the id-less member both get the fallback.
            var resolved = TeamAvatarResolver.Resolve(roster, map, 9);
            Assert.Equal(new[] { 4, 9, 9 }, resolved.ConvertAll(r => r.AssetIndex));
            Assert.Equal("zz", resolved[1].CharacterId);
        }

        [Fact]
        public void TtsProviderNeedsKeyAndVoiceForElevenLabs()
        {
            // ElevenLabs needs both a key and a non-empty voice. An empty own voice falls back to
            // the default "def", so ElevenLabs is chosen.
            Assert.Equal(TtsProvider.ElevenLabs, TtsProviderSelector.Choose(true, TtsProviderSelector.ResolveElevenVoice("", "def")));
            // A null own voice with an empty default leaves no voice, so OpenAi is chosen even
            // though a key is present.
            Assert.Equal(TtsProvider.OpenAi, TtsProviderSelector.Choose(true, TtsProviderSelector.ResolveElevenVoice(null, "")));
            // Without a key, OpenAi is chosen even when a voice is given.
            Assert.Equal(TtsProvider.OpenAi, TtsProviderSelector.Choose(false, "v"));
            Assert.Equal("own", TtsProviderSelector.ResolveOpenAiVoice("own", "alloy"));
            // An empty own OpenAI voice falls back to the default.
            Assert.Equal("alloy", TtsProviderSelector.ResolveOpenAiVoice("", "alloy"));
        }

        [Fact]
        public void PcmBufferGrowsAcrossAWrapAndPadsReads()
        {
            // The ring starts at 16 samples.
            var buffer = new PcmStreamBuffer(16);
            var samples = new float[40];
            for (int i = 0; i < samples.Length; i++) samples[i] = i;
            // Writing 12 samples and then reading 10 leaves the values 10 and 11 at ring slots 10
            // and 11.
            buffer.Write(samples, 12);
            var read = new float[10];
            Assert.Equal(10, buffer.Read(read, 10));
            // The tail wraps round the 16-sample ring, then growth must keep the order.
            buffer.Write(samples, 30);
            // The 2 unread samples plus 30 new ones make 32, more than the 16-sample ring, so the
            // buffer has grown.
            Assert.Equal(32, buffer.Available);
            var all = new float[34];
            // The read asks for 34 samples but returns only the 32 available. The remaining slots
            // are padded with zero, as all[33] shows.
            Assert.Equal(32, buffer.Read(all, 34));
            // The two old samples come first, then the new write from 0 onward. The last sample
            // written, 29, lands at index 31.
            Assert.Equal(new float[] { 10, 11, 0, 1, 2 }, new[] { all[0], all[1], all[2], all[3], all[4] });
            Assert.Equal(29f, all[31]);
            Assert.Equal(0f, all[33]);
            // Complete marks the end of the stream, and with nothing left to read the buffer
            // reports drained.
            buffer.Complete();
            Assert.True(buffer.IsDrained);
        }
    }
}
