using System;
using System.Collections.Generic;
using System.Reflection;
using Photon.Pun;
using Script;
using Script.Avatars;
using Script.General.Managers;
using Script.IHM.Desktop.Toolbar;
using Script.Licensing.Cryptlex;
using Script.Network.Photon;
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
    public class P13RemoteUserTests : IDisposable
    {
        private readonly OtherUserBehaviour m_user;
        private readonly Transform m_body, m_headFrame;

        public P13RemoteUserTests()
        {
            EngineLoop.Reset();
            P13PlayerTests.ForgetSingletons();
            P13PlayerTests.ForgetPlayerEvents();
            MainScene.Build();
            PhotonNetwork.Disconnect();
            PhotonNetwork.ConnectUsingSettings();
            PhotonNetwork.CreateRoom("Review");

            // The user prefab: body, its head frame with the name tags and key-plan hint, the hands and their networked parts.
            var root = new GameObject("Remote user", typeof(PhotonView));
            root.SetActive(false);
            Transform Part(string name, Transform parent, params Type[] components)
            {
                var part = new GameObject(name, components).transform;
                part.SetParent(parent, false);
                return part;
            }
            // The user's body is the prefab's root (its head holder when none is set).
            m_body = root.transform;
            Transform localFrame = Part("Local frame", m_body);
            m_headFrame = Part("Head frame", localFrame);
            m_user = root.AddComponent<OtherUserBehaviour>();
            var fields = new Dictionary<string, object>
            {
                ["m_localFrame"] = localFrame, ["m_headRotationLocalFrame"] = m_headFrame,
                ["m_realHead"] = Part("Real head", root.transform), ["m_realLeftHand"] = Part("Real left hand", root.transform),
                ["m_realRightHand"] = Part("Real right hand", root.transform),
                ["m_riggingHeadTarget"] = Part("Head target", m_headFrame),
                ["m_riggingLeftHandTarget"] = Part("Left hand target", m_body), ["m_riggingRightHandTarget"] = Part("Right hand target", m_body),
                ["m_leftHandHolder"] = Part("Left hand", root.transform, typeof(PhotonNetworkHand)),
                ["m_rightHandHolder"] = Part("Right hand", root.transform, typeof(PhotonNetworkHand)),
                ["m_photonNetworkDesktopHand"] = Part("Desktop hand", root.transform, typeof(PhotonNetworkHand)).GetComponent<PhotonNetworkHand>(),
                ["m_nameTextMesh"] = Part("Name", m_headFrame, typeof(TextMeshPro)).GetComponent<TextMeshPro>(),
                ["m_companyNameTextMesh"] = Part("Company", m_headFrame, typeof(TextMeshPro)).GetComponent<TextMeshPro>(),
                ["m_speakerInWorldAnimator"] = Part("Speaker", m_headFrame, typeof(Animator)).GetComponent<Animator>(),
            };
            FloorInteraction hint = Part("Key plan hint", m_headFrame, typeof(FloorInteraction)).GetComponent<FloorInteraction>();
            P03EquipmentTests.Set(hint, "m_keyPlanHintSpriteRenderer", Part("Icon", hint.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>());
            fields["m_keyplanHint"] = hint;
            fields["m_photonNetworkLeftHand"] = ((Transform)fields["m_leftHandHolder"]).GetComponent<PhotonNetworkHand>();
            fields["m_photonNetworkRightHand"] = ((Transform)fields["m_rightHandHolder"]).GetComponent<PhotonNetworkHand>();
            foreach (var field in fields) P03EquipmentTests.Set(m_user, field.Key, field.Value);
            ((Animator)fields["m_speakerInWorldAnimator"]).gameObject.SetActive(false);
            // Another client's user: this client does not control it.
            var view = root.GetComponent<PhotonView>();
            view.OwnershipTransfer = OwnershipOption.Takeover;
            view.TransferOwnership(PhotonNetwork.LocalPlayer.ActorNumber + 1);
            root.SetActive(true);
            EngineLoop.RunFrame();
        }

        public void Dispose()
        {
            OtherUserBehaviour.OtherUsers.Clear();
            PhotonNetwork.Disconnect();
            P13PlayerTests.ForgetPlayerEvents();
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

            m_user.SetUserColor(Color.blue);
            Assert.Equal(Color.blue, m_user.GetKeyPlanUserColor());

            Animator speaker = m_user.transform.Find("Local frame/Head frame/Speaker").GetComponent<Animator>();
            m_user.SetStateOfSpeakerInWorld(true, false);
            Assert.True(speaker.gameObject.activeSelf && speaker.GetBool("play"));
            m_user.SetStateOfSpeakerInWorld(false, false);
            Assert.False(speaker.gameObject.activeSelf);
        }

        [Fact]
        public void AnEmoteOfTheMenuPlaysOnTheUsersAvatarAndTheLocalPlayerCanJoinThem()
        {
            var wave = new AnimationClip { name = "Wave" };
            var emotes = ScriptableObject.CreateInstance<EmotesResources>();
            P03EquipmentTests.Set(emotes, "m_emotes", new List<EmoteStruct> { new EmoteStruct { AnimationClip = new AnimationClip { name = "Clap" } }, new EmoteStruct { AnimationClip = wave } });
            P03EquipmentTests.Make<DesktopEmotesMenu>("Emotes menu", m => P03EquipmentTests.Set(m, "m_emotesResources", emotes));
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
