using System;
using System.Collections.Generic;
using Photon.Pun;
using Script;
using Script.Avatars;
using Script.IHM.Desktop.Toolbar;
using Script.Network.Voice;
using TMPro;
using UnityEngine;
using Xunit;
using static Script.Serialization.StandardSerialization;

namespace Tests
{
    /// <summary>
    /// A remote user in a room, behind the licence gate: its copy on this client (the user prefab's parts), fed with the
    /// states and descriptions the other client sends.
    /// </summary>
    public class RemoteUserTests : IDisposable
    {
        private readonly OtherUserBehaviour m_user;
        private readonly Transform m_body, m_headFrame;

        public RemoteUserTests()
        {
            EngineLoop.Reset();
            PlayerTests.ForgetSingletons();
            PlayerTests.ForgetPlayerEvents();
            // Past the gate, the network manager finds the scene's network object; a room created, the launcher's network
            // manager spawns this user's own copy of the scene's user prefab.
            MainScene.Build().PhotonNetworkManager.Initialize();
            PhotonNetwork.Disconnect();
            EngineLoop.RunFrame(); // the lobby's menu hears of it before the new connection
            PhotonNetwork.ConnectUsingSettings();
            PhotonNetwork.CreateRoom("Review");
            EngineLoop.RunFrame();

            // Another client's user, as the network spawns it from the same prefab: this client does not control it.
            GameObject other = PhotonNetwork.Instantiate(MainScene.NetworkUserPrefabName, Vector3.zero, Quaternion.identity);
            var view = other.GetComponent<PhotonView>();
            view.OwnershipTransfer = OwnershipOption.Takeover;
            view.TransferOwnership(PhotonNetwork.LocalPlayer.ActorNumber + 1);
            // The user's body is the prefab's root (its head holder when none is set).
            m_user = other.GetComponent<OtherUserBehaviour>();
            m_body = other.transform;
            m_headFrame = other.transform.Find("Local frame/Head frame");
            EngineLoop.RunFrame();
        }

        public void Dispose()
        {
            OtherUserBehaviour.OtherUsers.Clear();
            PhotonNetwork.Disconnect();
            PlayerTests.ForgetPlayerEvents();
        }

        /// <summary>A half-bodied avatar as the avatar loader gives it: its head, eyes, hands and skin.</summary>
        private static GameObject HalfBodyAvatar()
        {
            var avatar = new GameObject("Avatar");
            Transform Bone(string name, Transform parent, Vector3 position)
            {
                var bone = new GameObject(name).transform;
                bone.SetParent(parent, false);
                bone.localPosition = position;
                return bone;
            }
            Transform hips = Bone("Hips", Bone("Armature", avatar.transform, Vector3.zero), new Vector3(0f, 1f, 0f));
            Transform head = Bone("Head", hips, new Vector3(0f, 0.6f, 0f));
            Bone("LeftEye", head, new Vector3(0.03f, 0.05f, 0.1f));
            Bone("LeftHand", hips, new Vector3(0.3f, 0.2f, 0f));
            Bone("RightHand", hips, new Vector3(-0.3f, 0.2f, 0f));
            Bone("Wolf3D_Avatar", avatar.transform, Vector3.zero).gameObject.AddComponent<SkinnedMeshRenderer>();
            return avatar;
        }

        private static VSPlayer.PlayerUpdateStateMessage State(Vector3 body, float yaw)
        {
            var rotation = Quaternion.Euler(0f, yaw, 0f);
            return new VSPlayer.PlayerUpdateStateMessage
            {
                SerializedBody = new SerializableTransform(body, rotation),
                SerializedHead = new SerializableTransform(body + new Vector3(0f, 1.7f, 0f), rotation),
                SerializedLeftHand = new SerializableTransform(body + new Vector3(0.3f, 1f, 0f), rotation),
                SerializedRightHand = new SerializableTransform(body + new Vector3(-0.3f, 1f, 0f), rotation),
            };
        }

        /// <summary>A state received from the other client, as its view's stream hands it over.</summary>
        private void Receive(VSPlayer.PlayerUpdateStateMessage state) =>
            m_user.OnPhotonSerializeView(new PhotonStream(false, new object[] { state }), new PhotonMessageInfo(null, 0, m_user.photonView));

        [Fact]
        public void ADesktopUsersPoseIsEasedFromOneReceivedStateToTheNextAndItsNameTagFollowsItsHead()
        {
            m_user.SetReadyPlayerMeHead(HalfBodyAvatar(), false);
            m_user.SetFirstFrame(State(new Vector3(2f, 0f, 0f), 0f));
            Assert.Equal(new Vector3(2f, 0f, 0f), m_body.position);
            Assert.Equal(new Vector3(2.3f, 1f, 0f), m_user.LeftHandHolder.position);

            // The next state comes ten physics steps later: the body goes from where it is towards it over as long.
            EngineLoop.RunFrames(10, Time.fixedDeltaTime);
            Receive(State(new Vector3(4f, 0f, 0f), 90f));
            EngineLoop.RunFrame(Time.fixedDeltaTime);
            Assert.InRange(m_body.position.x, 2f, 3.9f);
            EngineLoop.RunFrames(15, Time.fixedDeltaTime);
            Assert.Equal(4f, m_body.position.x, 4);
            Assert.Equal(90f, m_body.eulerAngles.y, 3);
            Assert.Equal(new Vector3(4f, 1.7f, 0f), m_headFrame.position);

            // The name tag floats above the avatar's head, facing whoever looks at the user.
            Transform name = m_user.GetComponentInChildren<TextMeshPro>().transform;
            Transform avatarHead = m_user.AvatarRealHeadTransform;
            Assert.Equal(avatarHead.position.y + 0.5f, name.position.y, 4);
            Assert.Equal(270f, name.eulerAngles.y, 3);
        }

        [Fact]
        public void TheDescriptionNamesTheUserAndAColourAndTheSpeakerShowsWhileTheyTalk()
        {
            m_user.SetReadyPlayerMeHead(HalfBodyAvatar(), false);
            m_user.SetPlayerDescription(new VSPlayer.PlayerDescriptionStateMessage
            {
                UserName = "Alice", UserCompanyName = "", UserColor = new SerializableColor(Color.red), UserHeight = 1.75f,
            });
            TextMeshPro[] tags = m_user.GetComponentsInChildren<TextMeshPro>(true);
            Assert.Equal("Alice", tags[0].text);
            Assert.False(tags[1].gameObject.activeSelf);
            Assert.Equal(Color.red, m_user.UserColor);
            // A description with a long company name and an avatar's address comes through the network's codec whole.
            var sent = new VSPlayer.PlayerDescriptionStateMessage
            {
                UserName = "Marie-Hélène Dubois", UserCompanyName = "Électricité de France, Centre d'Ingénierie Déconstruction et Environnement",
                AvatarUrl = "https://models.readyplayer.me/64f0c3b2a1b2c3d4e5f60718.glb", UserColor = new SerializableColor(Color.red),
            };
            var received = (VSPlayer.PlayerDescriptionStateMessage)VSPlayer.PlayerDescriptionStateMessage.Deserialize(VSPlayer.PlayerDescriptionStateMessage.Serialize(sent));
            Assert.Equal((sent.UserName, sent.UserCompanyName, sent.AvatarUrl), (received.UserName, received.UserCompanyName, received.AvatarUrl));

            m_user.SetUserColor(Color.blue);
            Assert.Equal(Color.blue, m_user.GetKeyPlanUserColor());

            // The speaker shows while they talk, and stays the user's when they put another avatar on.
            Animator speaker = m_user.transform.Find("Local frame/Speaker").GetComponent<Animator>();
            m_user.SetReadyPlayerMeHead(HalfBodyAvatar(), false);
            EngineLoop.RunFrame();
            m_user.SetStateOfSpeakerInWorld(true, false);
            Assert.True(speaker && speaker.gameObject.activeSelf && speaker.GetBool("play"));
            m_user.SetStateOfSpeakerInWorld(false, false);
            Assert.False(speaker.gameObject.activeSelf);

            // Joining the room gave this user their row on the VR overlay, whose microphone button mutes the voice
            // that the room's voice object plays under the player; leaving the room takes the row away.
            AudioHUDBehaviour hud = Assert.Single(VSPlayer.Instance.GetOverlayCameraVRCanvas().GetComponentsInChildren<AudioHUDBehaviour>());
            Assert.Equal(PhotonNetwork.LocalPlayer.ActorNumber, hud.UserId);
            AudioSource voice = VSPlayer.Instance.GetComponentInChildren<PhotonNetworkLinkBetweenAudioSourceAndDistantUser>().GetComponent<AudioSource>();
            hud.MuteOrUnmute(hud.image);
            Assert.True(hud.IsUserMute && voice.mute);
            PhotonNetwork.Disconnect();
            EngineLoop.RunFrame();
            Assert.False(hud);
        }

        [Fact]
        public void AnEmoteOfTheMenuPlaysOnTheUsersAvatarAndTheLocalPlayerCanJoinThem()
        {
            var wave = new AnimationClip { name = "Wave" };
            var emotes = ScriptableObject.CreateInstance<EmotesResources>();
            EquipmentTests.Set(emotes, "m_emotes", new List<EmoteStruct> { new EmoteStruct { AnimationClip = new AnimationClip { name = "Clap" } }, new EmoteStruct { AnimationClip = wave } });
            EquipmentTests.Make<DesktopEmotesMenu>("Emotes menu", m => EquipmentTests.Set(m, "m_emotesResources", emotes));
            m_user.SetReadyPlayerMeHead(HalfBodyAvatar(), false);

            m_user.SetEmote("Wave");
            var controller = Assert.IsType<AnimatorOverrideController>(m_user.AvatarAnimator.runtimeAnimatorController);
            Assert.Same(wave, controller["Emote"]);
            Assert.True(m_user.AvatarAnimator.GetBool(DesktopEmotesMenu.Emote));

            m_user.SetFirstFrame(State(new Vector3(6f, 0f, -3f), 0f));
            m_user.TeleportToThisPlayersPosition();
            Assert.Equal(new Vector3(6f, 0f, -3f), VSPlayer.Instance.transform.position);
        }
    }
}
