using System;
using System.Collections.Generic;
using _Miveno.Scripts.AssetLibrary;
using Miveno.Chatbots.Team;
using Mirror;
using UnityEngine;
using static Miveno.Example.SceneBuilder;

namespace Miveno.Example
{
    /// <summary>
    /// The asset library's content as its asset files would hold it: a placeholder prefab per
    /// asset (a box on layer AssetLibraryPrefab with its NetworkIdentity, collider, renderer and
    /// AssetLibraryObject), the library data listing them in asset-id order, the preset teams, and
    /// the billboards of linked files. An asset is added by a line in <see cref="Entries"/> (its
    /// index is its asset id), a team by a line in <see cref="Teams"/>.
    /// </summary>
    public static class AssetCatalog
    {
        public const string LayerName = "AssetLibraryPrefab";

        /// <summary>One library asset: its prefab's name, card texts and settings.</summary>
        public sealed class Entry
        {
            public string Name;
            public string DisplayName;
            public AssetLibraryCategory Category;
            public Vector3 Size = Vector3.one;
            public string Description = "";
            /// <summary>Set for an AI character (an avatar that can sit).</summary>
            public string CharacterId;
            public bool ChildSize;
            public bool TeamAvatar;
            /// <summary>What moves an AI character's mouth while it speaks.</summary>
            public Type MouthDriver = typeof(AvatarBlendshapeLipSync);
            /// <summary>An AI character's ElevenLabs voice (else it speaks with OpenAI's default voice).</summary>
            public string ElevenLabsVoiceId = "";
            /// <summary>Set for an object with an editing menu.</summary>
            public EditableObjectID? EditID;
            /// <summary>Its colourable meshes by part name; without them it cannot be coloured.</summary>
            public ObjectMeshPartName[] Parts;
            /// <summary>A fixed asset id the code names; the ids skipped before it hold no asset.</summary>
            public int Id = -1;
        }

        public static readonly List<Entry> Entries = new List<Entry>
        {
            new Entry { Name = "Stuhl", DisplayName = "Stuhl", Category = AssetLibraryCategory.Raumdesign_Objekte, Size = new Vector3(0.5f, 1f, 0.5f),
                Parts = new[] { ObjectMeshPartName.Sitz, ObjectMeshPartName.Lehne, ObjectMeshPartName.Gestell } },
            new Entry { Name = "Tisch", DisplayName = "Tisch", Category = AssetLibraryCategory.Raumdesign_Objekte, Size = new Vector3(1.2f, 0.75f, 0.7f),
                Parts = new[] { ObjectMeshPartName.Tischplatte, ObjectMeshPartName.Tischbein, ObjectMeshPartName.Tischbein, ObjectMeshPartName.Tischbein, ObjectMeshPartName.Tischbein } },
            new Entry { Name = "Pflanze", DisplayName = "Pflanze", Category = AssetLibraryCategory.Raumdesign_Objekte, Size = new Vector3(0.4f, 1.2f, 0.4f),
                Parts = new[] { ObjectMeshPartName.Topf } },
            new Entry { Name = "RundeWand", DisplayName = "Runde Wand", Category = AssetLibraryCategory.Raumdesign_Objekte, Size = new Vector3(3f, 2f, 0.3f),
                EditID = EditableObjectID.RoundedWall },
            new Entry { Name = "Buecherstapel", DisplayName = "Bücherstapel", Category = AssetLibraryCategory.Materialien_Objekte, Size = new Vector3(0.3f, 0.3f, 0.2f) },
            new Entry { Name = "Globus", DisplayName = "Globus", Category = AssetLibraryCategory.Materialien_Objekte, Size = new Vector3(0.4f, 0.5f, 0.4f) },
            new Entry { Name = "Lia", DisplayName = "Lia", Category = AssetLibraryCategory.Didaktik_Charaktere, Size = new Vector3(0.5f, 1.7f, 0.4f),
                Description = "Lehrerin für Mathematik und Physik.", CharacterId = "lia" },
            new Entry { Name = "Leon", DisplayName = "Leon", Category = AssetLibraryCategory.Didaktik_Charaktere, Size = new Vector3(0.4f, 1.3f, 0.3f),
                Description = "Schüler der fünften Klasse.", CharacterId = "leon", ChildSize = true,
                ElevenLabsVoiceId = "Leon-jung" },
            // The seating planner's marker: placed, it spawns the planner's board (asset 38) above it.
            new Entry { Name = "Sitzplaner", DisplayName = "Sitzplaner", Category = AssetLibraryCategory.Raumdesign_Objekte, Size = new Vector3(0.6f, 0.05f, 0.6f) },
            new Entry { Name = "SitzplanerTafel", DisplayName = "Sitzplaner-Tafel", Category = AssetLibraryCategory.Raumdesign_Objekte, Id = 38 },
            new Entry { Name = "Humboldt", DisplayName = "Alexander von Humboldt", Category = AssetLibraryCategory.Didaktik_Charaktere, Size = new Vector3(0.5f, 1.8f, 0.4f),
                CharacterId = "humboldt", TeamAvatar = true, MouthDriver = typeof(ULipSyncAutoBinder) },
            new Entry { Name = "Curie", DisplayName = "Marie Curie", Category = AssetLibraryCategory.Didaktik_Charaktere, Size = new Vector3(0.5f, 1.65f, 0.4f),
                CharacterId = "curie", TeamAvatar = true, MouthDriver = typeof(VisemeMouthDriver) },
            new Entry { Name = "Sokrates", DisplayName = "Sokrates", Category = AssetLibraryCategory.Didaktik_Charaktere, Size = new Vector3(0.5f, 1.75f, 0.4f),
                CharacterId = "sokrates", TeamAvatar = true },
        };

        public static readonly List<PresetTeam> Teams = new List<PresetTeam>
        {
            new PresetTeam { teamId = "forschungsteam", displayName = "Forschungsteam" },
            new PresetTeam { teamId = "debattierclub", displayName = "Debattierclub" },
        };

        /// <summary>The triggers of the AI avatars' animator controller (sitting, and the gestures
        /// TestAvatarController fires).</summary>
        static readonly string[] AvatarTriggers =
        {
            "sit_trigger", "happy_trigger", "frustrated_trigger", "raise_hand_trigger", "thinking_trigger", "nod_trigger",
            "start_sit_trigger", "unsure_trigger", "stand_trigger", "adult_point_trigger", "adult_explaining_trigger"
        };

        /// <summary>The AI avatars' gestures: the names the chat and the gesture menu use, and their triggers.</summary>
        static readonly string[] GestureNames = { "Freuen", "Frustriert", "Melden", "Nachdenken", "Nicken", "Unsicher", "Zeigen", "Reden" };
        static readonly string[] GestureTriggers =
        {
            "happy_trigger", "frustrated_trigger", "raise_hand_trigger", "thinking_trigger", "nod_trigger", "unsure_trigger",
            "adult_point_trigger", "adult_explaining_trigger"
        };

        /// <summary>Builds the prefabs under <paramref name="prefabs"/> (an inactive holder, as assets
        /// are outside the scene) and returns the library data listing them.</summary>
        public static AssetLibraryData Build(Transform prefabs)
        {
            int layer = NamedLayer(LayerName);
            var data = ScriptableObject.CreateInstance<AssetLibraryData>();
            var controller = new RuntimeAnimatorController { name = "AiAvatarAnimator" };
            controller.parameters = Array.ConvertAll(AvatarTriggers,
                t => new AnimatorControllerParameter { name = t, type = AnimatorControllerParameterType.Trigger });
            foreach (Entry entry in Entries)
            {
                while (data.Assets.Count < entry.Id)
                    data.Assets.Add(null);
                data.Assets.Add(Prefab(entry, prefabs, layer, controller));
            }
            data.PresetTeams.AddRange(Teams);
            return data;
        }

        /// <summary>A placeholder billboard per kind of linked file, in BillboardSpriteType order.</summary>
        public static GameObject[] Billboards(Transform prefabs)
        {
            var billboards = new List<GameObject>();
            foreach (BillboardSpriteType type in Enum.GetValues(typeof(BillboardSpriteType)))
            {
                var billboard = new GameObject("Billboard_" + type, typeof(MeshRenderer));
                billboard.transform.SetParent(prefabs, false);
                billboard.transform.localScale = new Vector3(0.3f, 0.3f, 0.01f);
                billboards.Add(billboard);
            }
            return billboards.ToArray();
        }

        static AssetLibraryObject Prefab(Entry entry, Transform prefabs, int layer, RuntimeAnimatorController controller)
        {
            var go = new GameObject(entry.Name, typeof(NetworkIdentity), typeof(MeshRenderer));
            go.transform.SetParent(prefabs, false);
            // Standing on its position.
            go.AddComponent<BoxCollider>().center = new Vector3(0, 0.5f, 0);
            go.transform.localScale = entry.Size;
            go.layer = layer;
            var asset = go.AddComponent<AssetLibraryObject>();
            asset.assetLibraryCategory = entry.Category;
            Set(asset, "displayName", entry.DisplayName);
            Set(asset, "description", entry.Description);
            Set(asset, "isNotColorable", entry.Parts == null);
            if (entry.Parts != null)
            {
                go.AddComponent<ColorableObject>();
                foreach (ObjectMeshPartName name in entry.Parts)
                {
                    var mesh = new GameObject(name.ToString(), typeof(MeshRenderer));
                    mesh.transform.SetParent(go.transform, false);
                    var part = mesh.AddComponent<ColorablePart>();
                    part.partName = name;
                    Set(part, "standardColor", Color.white);
                }
            }
            if (entry.EditID.HasValue)
            {
                Set(asset, "isEditable", true);
                Set(asset, "editID", entry.EditID.Value);
            }
            if (entry.CharacterId != null)
            {
                Set(asset, "isAiCharacter", true);
                Set(asset, "characterId", entry.CharacterId);
                Set(asset, "isTeamAvatar", entry.TeamAvatar);
                Set(asset, "canSit", true);
                var animated = go.AddComponent<TestAvatarController>();
                var animator = go.AddComponent<Animator>();
                animator.runtimeAnimatorController = controller;
                Set(animated, "m_animator", animator);
                var avatar = go.AddComponent<AvatarConfiguration>();
                avatar.childSizeAvatar = entry.ChildSize;
                avatar.elevenLabsVoiceId = entry.ElevenLabsVoiceId;
                var gestures = go.AddComponent<AvatarAnimationConfiguration>();
                Set(gestures, "animator", animator);
                Set(gestures, "animationTriggers", GestureTriggers);
                Set(gestures, "animationDisplayNames", GestureNames);
                Set(avatar, "avatarName", entry.DisplayName);
                Face(go, entry.MouthDriver);
            }
            return asset;
        }

        /// <summary>An AI avatar's head bone, which nods while it speaks, and its face: a skinned
        /// mesh with the viseme blend shapes its mouth driver moves.</summary>
        static void Face(GameObject avatar, Type mouthDriver)
        {
            var head = new GameObject("DEF-spine.006");
            head.transform.SetParent(avatar.transform, false);
            head.transform.localPosition = new Vector3(0, 0.9f, 0);
            var mesh = new Mesh { name = "FaceVisemes" };
            foreach (string viseme in new[] { "aa", "E", "ih", "oh", "ou" })
                mesh.AddBlendShapeFrame(viseme, 100f, null, null, null);
            var face = new GameObject("Face", typeof(SkinnedMeshRenderer));
            face.transform.SetParent(head.transform, false);
            face.GetComponent<SkinnedMeshRenderer>().sharedMesh = mesh;
            avatar.AddComponent<AvatarLipSync>();
            if (mouthDriver == typeof(ULipSyncAutoBinder))
                avatar.AddComponent<uLipSync.uLipSync>().profile = ScriptableObject.CreateInstance<uLipSync.Profile>();
            avatar.AddComponent(mouthDriver);
        }

        /// <summary>The layer of that name, naming the first free user layer if none has it (the
        /// project's tag manager).</summary>
        public static int NamedLayer(string name)
        {
            int layer = LayerMask.NameToLayer(name);
            for (int i = 8; layer < 0 && i < 32; i++)
            {
                if (LayerMask.LayerToName(i) == "")
                {
                    LayerMask.SetLayerName(i, name);
                    layer = i;
                }
            }
            return layer;
        }
    }
}
