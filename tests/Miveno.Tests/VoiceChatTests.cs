/*
 * Tests voice chat between the local player and one peer whose connection is recorded. What the
 * local microphone sends shows up in AnnaGot, and AnnaSays injects segments as if they came from
 * the peer's client. The microphone hears a fixed tone, so sending can be checked by sample
 * values. IDs are net IDs cut to short, the form the messages carry. Mute, push-to-talk,
 * announcements, zones and the options all act on the own mute status that decides whether
 * segments go out.
 */
using System.Collections.Generic;
using System.Linq;
using Adrenak.UniMic;
using Adrenak.UniVoice;
using _Miveno.Scripts.UniNet;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Miveno.Tests
{
    /// <summary>Voice chat in the room, with a microphone that hears a tone and a second user (anna).</summary>
    public class VoiceChatTests : RoomWorld
    {
        private readonly NetworkConnectionToClient anna;

        public VoiceChatTests() : base(true, "Mikrofon", "Headset")
        {
            // 48000 samples at 16000 Hz make a 3 s mono clip.
            AudioClip tone = AudioClip.Create("Ton", 48000, 1, 16000, false);
            // Amplitude 0.5 with 0.2 rad per sample gives about 509 Hz (16000 × 0.2 / 2π). Only
            // the tone's peaks near 0.5, not silence, can lift a sent segment above 0.4.
            tone.SetData(Enumerable.Range(0, 48000).Select(i => 0.5f * Mathf.Sin(i * 0.2f)).ToArray(), 0);
            Microphone.Hear(tone);
            anna = Peer("anna");
        }

        private static VoiceChatManager Voice => VoiceChatManager.Instance;
        /// <summary>
        /// Net IDs are cast to short because the audio messages address players by short IDs.
        /// </summary>
        private short AnnaID => (short)anna.identity.netId;
        private short OwnID => (short)Player.GetComponent<NetworkIdentity>().netId;
        private List<AudioSegmentNetworkMessage> AnnaGot => MirrorPeers.Received(anna).OfType<AudioSegmentNetworkMessage>().ToList();
        private AudioSource AnnasVoice => anna.identity.GetComponentInChildren<AudioSource>();

        /// <summary>Anna's client sends a segment of her microphone.</summary>
        private void AnnaSays(bool spatial = true)
        {
            // 1600 samples at 16000 Hz are 0.1 s of a constant 0.4, a value easy to find again in
            // the player's output.
            var segment = new ChatroomAudioSegment { frequency = 16000, channelCount = 1, samples = Enumerable.Repeat(0.4f, 1600).ToArray() };
            MirrorPeers.Send(anna, new AudioSegmentNetworkMessage(AnnaID, OwnID, segment, spatial));
            // The 0.05 s gives the message time to arrive and the voice time to start.
            Engine.RunFor(0.05f);
        }

        [Fact]
        public void UnmutedMicrophoneReachesThePeerAndThePeersVoicePlaysOnItsAvatar()
        {
            // The microphone starts muted.
            Assert.True(Voice.GetOwnMuteStatus());
            Do("click MicrophoneButton");
            Engine.RunFor(1f);

            // Counts one second of sending; the bounds allow for frame timing around the click.
            Assert.InRange(AnnaGot.Count, 12, 14);
            // Every segment goes from the own ID to the peer's ID, at 16 kHz with 1600 samples,
            // marked spatial.
            Assert.All(AnnaGot, m => Assert.Equal((OwnID, AnnaID, 16000, 1600, true), (m.sender, m.recipient, m.frequency, m.samples.Length, m.SpatialAudio)));
            // The maximum exceeds 0.4 only if the tone was sent.
            Assert.True(AnnaGot.Last().samples.Max() > 0.4f);

            AnnaSays();
            var samples = new float[256];
            AnnasVoice.GetOutputData(samples, 0);
            Assert.True(AnnasVoice.isPlaying);
            // Spatial segments play fully 3D on the peer's avatar.
            Assert.Equal(1f, AnnasVoice.spatialBlend);
            // Constant input comes out as 0.4 to three decimals.
            Assert.Equal(0.4f, samples.Last(), 3);
        }

        [Fact]
        public void MutingStopsSending()
        {
            Do("click MicrophoneButton");
            // The second click mutes again, and the count taken after it is the baseline.
            Do("click MicrophoneButton");
            int sent = AnnaGot.Count;
            Engine.RunFor(1f);

            Assert.True(Voice.GetOwnMuteStatus());
            Assert.Equal("Mikrofon aus", Room.Hud.transform.Find("PlayerInteractionButtons/MicrophoneButton/Icon").GetComponent<Image>().sprite.name);
            // No segment is sent after muting.
            Assert.Equal(sent, AnnaGot.Count);
        }

        [Fact]
        public void ADestroyedHudNoLongerFollowsTheMicrophone()
        {
            Image icon = Room.Hud.transform.Find("PlayerInteractionButtons/MicrophoneButton/Icon").GetComponent<Image>();
            Object.Destroy(Room.Hud.gameObject);
            // One step lets the destroy take effect before the microphone state changes.
            Engine.Step();

            Do("hold V");
            Assert.False(Voice.GetOwnMuteStatus());
            // Push-to-talk still unmutes, but the destroyed HUD's icon is no longer updated, and
            // nothing fails.
            Assert.Equal("Mikrofon aus", icon.sprite.name);
        }

        [Fact]
        public void AMutedPeerIsNotPlayed()
        {
            // Muting the peer locally keeps their segments from playing.
            Voice.SetMuteStatusForID(AnnaID, true);
            AnnaSays();

            Assert.True(Voice.GetMuteStatusForID(AnnaID));
            Assert.False(AnnasVoice.isPlaying);
        }

        [Fact]
        public void AnAnnouncementSwitchesReceiversTo2DAndShowsOnTheHud()
        {
            Do("click AnnouncementButton");
            Engine.RunFor(0.5f);

            // An announcement also unmutes the microphone.
            Assert.False(Voice.GetOwnMuteStatus());
            Assert.Equal("Durchsage an", Room.Hud.transform.Find("PlayerInteractionButtons/AnnouncementButton/Icon").GetComponent<Image>().sprite.name);
            // Outgoing segments are now non-spatial.
            Assert.False(AnnaGot.Last().SpatialAudio);

            AnnaSays(spatial: false);
            // Incoming non-spatial segments play in 2D.
            Assert.Equal(0f, AnnasVoice.spatialBlend);
        }

        [Fact]
        public void AZoneMutesThePeersOutsideIt()
        {
            Do("click MicrophoneButton");
            Player.transform.position = Room.GroupRoom.transform.position;
            // Half a second lets the zone register the move before the baseline count.
            Engine.RunFor(0.5f);
            int sent = AnnaGot.Count;
            Engine.RunFor(0.5f);

            // The zone's audience holds only the own player, so the peer outside it gets nothing.
            Assert.Equal(new List<short> { OwnID }, Room.GroupRoom.GetCurrentAudience());
            Assert.Equal(sent, AnnaGot.Count);

            anna.identity.transform.position = Room.GroupRoom.transform.position;
            Engine.RunFor(0.5f);
            // Once the peer is inside the zone too, segments reach them again.
            Assert.True(AnnaGot.Count > sent);
        }

        [Fact]
        public void TheOptionsChooseTheMicrophoneAndMuteIt()
        {
            Do("click MenuButton");
            Do("click OptionsButton");
            Do("type AudioInput Headset");
            // Typing the device name into the options selects that microphone.
            Assert.Equal("Headset", Mic.Instance.CurrentDeviceName);

            Do("click MuteMicrophone");
            // The options' mute toggle unmutes here, because the microphone started muted.
            Assert.False(Voice.GetOwnMuteStatus());
            Engine.RunFor(0.5f);
            Assert.NotEmpty(AnnaGot);
        }

        [Fact]
        public void HoldingThePushToTalkKeySendsWhileHeld()
        {
            Do("hold V");
            Engine.RunFor(0.5f);
            Assert.False(Voice.GetOwnMuteStatus());
            Assert.NotEmpty(AnnaGot);
            Assert.Contains("Spricht", ConsolePlayer.Show());

            Do("release V");
            Assert.True(Voice.GetOwnMuteStatus());
            Assert.Contains("halten zum Sprechen", ConsolePlayer.Show());
        }
    }
}
