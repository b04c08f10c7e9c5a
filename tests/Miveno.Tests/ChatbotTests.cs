/*
 * Drives the room scene end to end through console commands (hover, key, click, type, hold, mic)
 * to test conversations with library characters. It covers the mode picker, connecting, replies
 * streamed into the chat window, spoken replies with stepped captions, gesture triggers, voice
 * input, finishing, interrupting, marker prompts and refused tokens. The constructor saves a token
 * in the shared store before each test, and most tests blank the speech keys first. The helpers
 * place a character, choose local chat and wait for the window. Engine.RunUntil waits with a
 * timeout in seconds, and private fields and static events are read by reflection.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using _Miveno.Scripts.AssetLibrary;
using _Miveno.Scripts.Chatbots.Tts;
using Miveno.Chatbots.Team.Core;
using Miveno.Example;
using TMPro;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Miveno.Tests
{
    /// <summary>Talking to an AI character placed from the library: picker, connection, chat window, voice, gestures.</summary>
    public class ChatbotTests : RoomWorld
    {
        public ChatbotTests()
        {
            // Every test starts with this token saved. Tests that need another token overwrite it.
            PlayerTokenStore.Default.Save("kb_sk_gast");
        }

        /// <summary>The chat window's caption texts, oldest first.</summary>
        private List<TMP_Text> Bubbles => Room.Chatbot.GetComponentsInChildren<TMP_Text>().Where(t => t.name == "Message").ToList();

        /// <summary>
        /// Reads the handler's private sessionId field by reflection, so the field name here must
        /// match the handler's.
        /// </summary>
        private string SessionId => (string)typeof(ChatbotConversationHandler).GetField("sessionId", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Room.Chatbot);

        private TMP_Text Info => Room.Chatbot.transform.Find("Background/InfoMessage").GetComponent<TMP_Text>();

        private static void SpeechOff()
        {
            // Both speech keys are blanked, so the test can check replies as text without any
            // voice playback.
            SceneBuilder.Set(TtsService.Instance, "openAiApiKey", "");
            SceneBuilder.Set(TtsService.Instance, "elevenLabsApiKey", "");
        }

        /// <summary>Places the library's character at x in front of the player.</summary>
        private static AssetLibraryObject Place(string name, float x)
        {
            AssetLibraryTests.Open("DidaktikCharaktereButton");
            // The x value is formatted into an "x 0 3" position string.
            AssetLibraryTests.Place(name, x + " 0 3");
            // Clicks the library button again to close the library.
            Do("click AssetLibraryButton");
            // The placed instance carries the "(Clone)" suffix on its name.
            return GameObject.Find(name + "(Clone)").GetComponent<AssetLibraryObject>();
        }

        /// <summary>Clicks the character and chooses to talk alone.</summary>
        private static void Choose(AssetLibraryObject character)
        {
            // Hovering and pressing the left mouse button opens the mode picker. LocalChatButton
            // then chooses to talk alone.
            Do("hover " + character.name);
            Do("key Mouse0");
            Do("click LocalChatButton");
        }

        private AssetLibraryObject Talk(string name)
        {
            AssetLibraryObject character = Place(name, 0);
            Choose(character);
            // Waits up to 5 seconds for the chat window to open.
            Assert.True(Engine.RunUntil(() => Room.Chatbot.Active, 5));
            return character;
        }

        private static void Send(string message)
        {
            // Types into the input field; Return then sends the message.
            Do("type ChatbotInput " + message);
            Do("key Return");
        }

        /// <summary>
        /// A reply counts as finished when the bubble count matches and the last bubble has lost
        /// the streaming cursor "▌". Bubbles alternate between question and reply, so 2 means one
        /// exchange and 4 means two.
        /// </summary>
        private bool Answered(int bubbles) => Engine.RunUntil(() => Bubbles.Count == bubbles && !Bubbles.Last().text.EndsWith("▌"), 10);

        [Fact]
        public void HoveringShowsTheBadgeAClickThePickerAndLocalConnectsTheChatWindow()
        {
            AssetLibraryObject lia = Place("Lia", 0);
            Do("hover Lia(Clone)");
            // Hovering a placed character shows the chat badge.
            Assert.Contains("AvatarChatHintBadge\n  Label \"💬\"", ConsolePlayer.Show());

            Do("key Mouse0");
            // Clicking the character opens the picker, titled with the character's name.
            Assert.True(Room.ModePicker.Active);
            Assert.Contains("ModePickerTitle \"Lia\"", ConsolePlayer.Show());
            Do("click LocalChatButton");
            Assert.False(Room.ModePicker.Active);
            Assert.True(Engine.RunUntil(() => Room.Chatbot.Active, 5));

            // With a token already saved, connecting does not show the credentials window.
            Assert.False(Room.Credentials.Active);
            Assert.True(lia.IsInActiveConversation);
            // The credentials window also records the current partner.
            Assert.Same(lia, Room.Credentials.GetConversationPartner());
        }

        [Fact]
        public void ACharacterCardShowsItsPreviewInsideItsPreviewBox()
        {
            AssetLibraryTests.Open("DidaktikCharaktereButton");
            var preview = (RectTransform)GameObject.Find("Lia_Preview").transform;
            Rect box = ((RectTransform)preview.parent).rect;
            // The preview's rect is moved into the parent's space: its local position plus the
            // rect's min corner. It must then lie fully inside the box.
            var shown = new Rect((Vector2)preview.localPosition + preview.rect.min, preview.rect.size);
            Assert.True(box.xMin <= shown.xMin && shown.xMax <= box.xMax && box.yMin <= shown.yMin && shown.yMax <= box.yMax,
                "preview " + shown + " in box " + box);
        }

        [Fact]
        public void ASentMessageStreamsIntoAnAiBubbleAndCompletesWithTheCleanTextInTheServicesSession()
        {
            SpeechOff();
            Talk("Lia");
            Send("Wie rechnet man Brüche?");
            Assert.Equal("Wie rechnet man Brüche?", Bubbles[0].text);
            TMP_Text reply = Bubbles[1];
            // While streaming, the reply grows and ends with the cursor, and it shows no
            // "Thinking" placeholder.
            Assert.True(Engine.RunUntil(() => reply.text.Length > 12 && reply.text.EndsWith("▌"), 5), reply.text);
            Assert.DoesNotContain("Thinking", reply.text);

            Assert.True(Answered(2));
            Assert.Equal("Du fragst: „Wie rechnet man Brüche?“ Als Lehrerin für Mathematik und Physik gehe ich das mit dir "
                + "Schritt für Schritt an.  Was weißt du schon über Brüche?", reply.text);
            // The reply's owner label carries the character's name.
            Assert.Equal("Lia", reply.transform.parent.Find("MessageOwner").GetComponent<TMP_Text>().text);

            // The next message continues the session the service issued (for an unknown one it issues another).
            string issued = SessionId;
            // The service issues the session id, and the id starts with "sess_".
            Assert.StartsWith("sess_", issued);
            Send("Und was ist mit Prozenten?");
            Assert.True(Answered(4));
            // The second message reuses the same session.
            Assert.Equal(issued, SessionId);
        }

        [Fact]
        public void WithSpeechTheReplyPlaysOnTheCharacterAndItsCaptionRevealsInStep()
        {
            AssetLibraryObject lia = Talk("Lia");
            Send("Hallo");
            // With speech on, the test waits until the character has an AudioSource and that
            // source is playing.
            Assert.True(Engine.RunUntil(() => lia.GetComponent<AudioSource>() != null && lia.GetComponent<AudioSource>().isPlaying, 10));
            var voice = lia.GetComponent<AudioSource>();
            // The voice is fully spatial and fades out with linear rolloff.
            Assert.Equal((1f, AudioRolloffMode.Linear), (voice.spatialBlend, voice.rolloffMode));
            TMP_Text caption = Bubbles[1];
            Assert.StartsWith("Hallo, ich bin Lia", caption.text);
            // The caption reveals itself step by step through maxVisibleCharacters, so only a few
            // characters show at first.
            int shown = caption.maxVisibleCharacters;
            Assert.True(shown < 15, "shown " + shown);
            Engine.RunFor(2f);
            // After 2 seconds, 25 to 35 more characters show, which is about 12.5 to 17.5
            // characters per second.
            Assert.InRange(caption.maxVisibleCharacters, shown + 25, shown + 35);
            var heard = new float[512];
            voice.GetOutputData(heard, 0);
            // Non-zero output samples mean the voice is actually audible.
            Assert.Contains(heard, s => s != 0f);

            // A new message while she speaks ends that voice and shows its caption in full; the
            // new reply speaks and reveals in its own bubble, and the voice stops when it is said.
            Send("Wie rechnet man Brüche?");
            // int.MaxValue means the old caption is now shown in full.
            Assert.Equal(int.MaxValue, caption.maxVisibleCharacters);
            Assert.True(Engine.RunUntil(() => Bubbles.Count == 4 && voice.isPlaying, 10));
            // The new reply in bubble 3 is still revealing while it is spoken.
            Assert.True(Bubbles[3].maxVisibleCharacters < Bubbles[3].text.Length);
            // When the speech ends, the voice stops and the caption is shown in full.
            Assert.True(Engine.RunUntil(() => !voice.isPlaying && Bubbles[3].maxVisibleCharacters == int.MaxValue, 30));
        }

        [Fact]
        public void AGestureTagFiresItsTriggerAndTheGestureMenuOpensFromTheChat()
        {
            SpeechOff();
            AssetLibraryObject lia = Talk("Lia");
            var animator = lia.GetComponent<Animator>();
            Send("Hallo");
            // A gesture tag in the reply sets the animator's happy_trigger.
            Assert.True(Engine.RunUntil(() => animator.GetBool("happy_trigger"), 10));

            Do("click ChatbotGesturesButton");
            Do("click AvatarGesturesButton");
            Assert.True(Room.GestureMenu.Active);
            Assert.Contains("GestureMenuHeader \"Lia\"", ConsolePlayer.Show());
            // This gesture button sets thinking_trigger on the partner's animator.
            Do("click GestureButton(Clone)#4");
            Assert.True(animator.GetBool("thinking_trigger"));

            // Closed and opened again from Lia's menu, the panel lists each gesture once.
            Transform gestures = Room.GestureMenu.transform.Find("Scroll View/Gestures");
            int count = gestures.childCount;
            // Two rounds of closing and reopening must not add the gesture buttons again.
            foreach (string command in new[] { "click ChatbotGesturesButton", "click AvatarGesturesButton", "click ChatbotGesturesButton", "click AvatarGesturesButton" })
            {
                Do(command);
            }
            Assert.True(Room.GestureMenu.Active);
            Assert.Equal(count, gestures.childCount);
        }

        [Fact]
        public void HoldingTTranscribesTheRecordingAndSendsIt()
        {
            SpeechOff();
            Talk("Lia");
            // The server's speech endpoint renders a spoken question as a WAV file, which is then
            // fed to the microphone.
            string wav = Path.GetTempFileName();
            using (var http = new HttpClient())
            using (var request = new HttpRequestMessage(HttpMethod.Post, Server.Url + "/v1/audio/speech"))
            {
                // A test bearer key for the server's speech endpoint.
                request.Headers.Add("Authorization", "Bearer sk-test");
                request.Content = new StringContent("{\"input\":\"Was ist ein Bruch?\",\"response_format\":\"wav\"}", Encoding.UTF8, "application/json");
                File.WriteAllBytes(wav, http.Send(request).Content.ReadAsByteArrayAsync().Result);
            }
            // Uses the WAV file as the microphone input.
            Do("mic " + wav);

            Do("hold T");
            // While T is held, the input field shows the recording prompt.
            Assert.Equal("Recording... (Click to Stop)", Room.Chatbot.transform.Find("Background/ChatbotInput/Text").GetComponent<TMP_Text>().text);
            Engine.RunFor(2f);
            Do("release T");

            Assert.True(Answered(2));
            // The transcribed question describes the recording: its word count and a duration of
            // 2-point-something seconds, written with a decimal comma, from the 2-second hold.
            Assert.Matches(@"^Gesprochene Frage mit \d+ (Wort|Wörtern) in 2,\d Sekunden$", Bubbles[0].text);
        }

        [Fact]
        public void FinishingEndsTheConversationClearsTheTranscriptAndCloses()
        {
            SpeechOff();
            AssetLibraryObject lia = Talk("Lia");
            Send("Hallo");
            Assert.True(Answered(2));

            // Finishing ends the conversation outright, unlike the close button.
            Do("click FinishConversationButton");

            Assert.False(Room.Chatbot.Active);
            Assert.False(Room.Chatbot.ActiveConversation);
            Assert.False(lia.IsInActiveConversation);
            // The transcript is cleared along with the conversation.
            Assert.Empty(Bubbles);
        }

        [Fact]
        public void DestroyedChatWindowsLeaveTheStaticEventsTheyJoined()
        {
            // A second copy of the credentials window destroys itself; then the scene's windows go as on unloading.
            Object.Instantiate(Room.Credentials.gameObject, Room.Credentials.transform.parent);
            // One step lets the duplicate credentials window destroy itself.
            Engine.Step();
            // Destroy takes effect at the next step, so the Step below is needed before checking.
            Object.Destroy(Room.Chatbot.gameObject);
            Object.Destroy(Room.Credentials.gameObject);
            Engine.Step();

            // An interrupt and a failed connection reach no destroyed window.
            Assert.Null(typeof(PRINOLORInterruptConversationUI).GetField("OnInterruptConversation", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
            Assert.Null(typeof(PRINOLORConnectionManager).GetField("OnConnectionFailed", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
        }

        [Fact]
        public void ClickingAnotherCharacterWhileOneTalksAsksAndInterruptingSwitchesThePartner()
        {
            SpeechOff();
            // Leon accepts this token but refuses the constructor's token, as the last test shows.
            PlayerTokenStore.Default.Save("kb_sk_klasse7a");
            AssetLibraryObject leon = Place("Leon", 2);
            AssetLibraryObject lia = Talk("Lia");
            // Closing the window leaves the conversation active in the background.
            Do("click ChatbotCloseButton");
            Assert.True(Room.Chatbot.ActiveConversation);

            Choose(leon);
            // Choosing another character during an active conversation asks before switching.
            Assert.True(Room.InterruptDialog.Active);
            // Continue keeps the current partner.
            Do("click ContinueButton");
            Assert.False(Room.InterruptDialog.Active);
            Assert.True(lia.IsInActiveConversation);

            Choose(leon);
            // Interrupt ends the current conversation and connects to the new character.
            Do("click InterruptButton");
            Assert.True(Engine.RunUntil(() => Room.Chatbot.Active, 5));
            Assert.False(lia.IsInActiveConversation);
            Assert.True(leon.IsInActiveConversation);
            Send("Hallo");
            Assert.True(Answered(2));
            Assert.StartsWith("Hallo, ich bin Leon", Bubbles[1].text);
        }

        [Fact]
        public void AMarkersPromptStartsAConversationWithItsCharacterAndThenGoesToTheOpenOne()
        {
            SpeechOff();
            Do("hover MarkerPhotosynthese");
            // A marker's hover label combines the chat icon with its topic.
            Assert.Contains("Label \"💬 Photosynthese\"", ConsolePlayer.Show());
            Do("key Mouse0");
            Assert.Contains("ModePickerTitle \"Lumi\"", ConsolePlayer.Show());
            // The marker's prompt is sent at once as the first message to its character.
            Do("click LocalChatButton");
            Assert.True(Answered(2));
            Assert.Equal("Wie funktioniert die Photosynthese?", Bubbles[0].text);
            Assert.True(Room.Lumi.IsInActiveConversation);

            // With a conversation open, the next marker sends its prompt into that conversation
            // without showing the picker.
            Do("hover MarkerBrüche");
            Do("key Mouse0");
            Assert.True(Answered(4));
            Assert.Equal("Wie rechnet man mit Brüchen?", Bubbles[2].text);
            Assert.False(Room.ModePicker.Active);
        }

        [Fact]
        public void ATokenTheServiceRefusesShowsItsErrorInTheCredentialsAndInTheChat()
        {
            SpeechOff();
            // The guest token is not Leon's: the connection fails and the credentials window says so.
            Choose(Place("Leon", 2));
            // The connection fails and the credentials window shows the error text.
            Assert.True(Engine.RunUntil(() => ConsolePlayer.Show().Contains("Verbindung nicht möglich"), 10));
            Assert.True(Room.Credentials.Active);
            Assert.False(Room.Chatbot.Active);
            Do("click CredentialsCloseButton");

            // Lia takes it; once the token expires, her reply is refused with the service's text.
            Talk("Lia");
            // The token is swapped mid-conversation for one the service refuses.
            PlayerTokenStore.Default.Save("kb_sk_abgelaufen");
            Send("Hallo");
            Assert.True(Engine.RunUntil(() => Info.gameObject.activeSelf, 10));
            // The info line shows the service's error message with its HTTP status.
            Assert.Equal("Fehler: Invalid API key (HTTP 401)", Info.text);
            // The failed reply bubble is marked with an error tag and coloured red.
            Assert.Equal(" [FEHLER]", Bubbles[1].text);
            Assert.Equal(Color.red, Bubbles[1].color);
        }
    }
}
