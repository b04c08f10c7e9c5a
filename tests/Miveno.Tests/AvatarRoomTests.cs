using System.IO;
using UnityEngine;
using UnityStandIn;
using Xunit;
using static Miveno.Tests.AvatarMenuTests;

namespace Miveno.Tests
{
    /// <summary>The player's avatar in the room: the own model, a change from the menu, and the model of another user.</summary>
    public class AvatarRoomTests : RoomWorld
    {
        private static GameObject Model(GameObject player, string name)
        {
            Transform model = player.transform.Find(name + "(Clone)");
            return model != null && model.gameObject.activeSelf ? model.gameObject : null;
        }

        [Fact]
        public void ThePlayerWearsTheChosenAvatarAndAConfirmInTheRoomSwapsIt()
        {
            GameObject lena = Model(Player, "Lena");
            Assert.NotNull(lena);
            Assert.Equal(Lena, Player.GetComponent<PlayerComponent>().avatarUrl);
            Assert.Equal(3999, lena.GetComponentInChildren<SkinnedMeshRenderer>().material.renderQueue);

            Do("click MenuButton");
            Do("click PresetAvatarButton");
            Do("click AvatarPresetEntry(Clone)#2");
            Do("click ConfirmAvatarButton");
            Assert.Equal(Mia, Player.GetComponent<PlayerComponent>().avatarUrl);
            Assert.NotNull(Model(Player, "Mia"));
            Assert.False(lena.activeSelf);
            Assert.Same(Scene.AvatarManager.transform, lena.transform.parent);
            // Outside the lobby the profile is saved on the server too.
            Assert.True(Engine.RunUntil(() => File.ReadAllText(ServerDataFile).Contains(Mia), 10));
        }

        [Fact]
        public void TheRemoteCopySwapsItsModelWhenItsAvatarUrlChanges()
        {
            GameObject anna = Peer("anna").identity.gameObject;
            PlayerComponent remote = anna.GetComponent<PlayerComponent>();
            Assert.Equal(Lena, remote.avatarUrl);

            // What the other user's client writes reaches the host's copy, whose hook puts the model on.
            remote.avatarUrl = Leon;
            Engine.RunFor(0.1f);
            GameObject leon = Model(anna, "Leon");
            Assert.NotNull(leon);

            // A model that must be downloaded first comes a frame later; the old one goes back to the pool.
            remote.avatarUrl = "https://models.readyplayer.me/fedcba9876543210fedcba98.glb";
            Assert.True(Engine.RunUntil(() => Model(anna, "fedcba9876543210fedcba98") != null, 2));
            Assert.False(leon.activeSelf);
            Assert.NotNull(Model(Player, "Lena"));
        }
    }
}
