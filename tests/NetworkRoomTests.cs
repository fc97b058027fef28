using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using Script;
using Script.Formation.Data;
using Script.General.Managers;
using Script.Licensing.Cryptlex;
using Script.Network.Photon;
using Script.Network.Voice;
using Script.Serialization.Objects;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// The multi-user lobby behind the licence gate: the launcher of the main scene connects, creates
    /// a room with its password and joins the rooms the lobby lists by its rules (the Photon
    /// stand-in is one offline client, so the other users' rooms reach it as the lobby's list).
    /// </summary>
    public class NetworkRoomTests : IDisposable
    {
        private readonly Dictionary<string, TMP_InputField> m_fields = new Dictionary<string, TMP_InputField>();

        public NetworkRoomTests()
        {
            PlayerTests.ForgetSingletons(inputManager: false);
            PhotonNetwork.Disconnect(); // before the new scene, which its late callback would disconnect from the lobby
            EngineLoop.Reset();
        }

        public void Dispose() => PhotonNetwork.Disconnect();

        /// <summary>The main scene, whose launcher connects to the lobby at its start, and the launcher's fields.</summary>
        private PhotonNetworkLauncherBehaviour Launcher()
        {
            MainScene.Build();
            EngineLoop.RunFrames(3);
            var launcher = Object.FindObjectOfType<PhotonNetworkLauncherBehaviour>();
            foreach (string field in new[] { "m_createRoomNameIf", "m_joinRoomNameIf", "m_createPasswordIf", "m_joinPasswordIf", "m_playerNameIf", "m_playerCompanyNameIf" })
                m_fields[field] = (TMP_InputField)typeof(PhotonNetworkLauncherBehaviour).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(launcher);
            Assert.True(launcher.m_hasJoinedLobby);
            Assert.True(PhotonNetwork.InLobby);
            return launcher;
        }

        private static string Notification() => Object.FindObjectsOfType<NotificationBehaviour>().Single().Text.text;

        [Fact]
        public void TheLauncherCreatesAPasswordRoomAndJoinsItAsItsHost()
        {
            PhotonNetworkLauncherBehaviour launcher = Launcher();
            m_fields["m_playerNameIf"].text = "Alice";
            m_fields["m_playerCompanyNameIf"].text = "Atelier Nord";
            m_fields["m_createRoomNameIf"].text = "Revue";
            m_fields["m_createPasswordIf"].text = "1234";
            int episodeListeners = FormationUnit.OnFormationEpisodeLaunched?.GetInvocationList().Length ?? 0;
            launcher.CreateRoom();
            EngineLoop.RunFrames(2);
            // The room's own user drops its API camera, which leaves the formation episodes it followed from its start.
            Assert.Equal(episodeListeners, FormationUnit.OnFormationEpisodeLaunched?.GetInvocationList().Length ?? 0);

            Assert.True(PhotonNetwork.IsMasterClient);
            Assert.Equal("Revue", PhotonNetwork.CurrentRoom.Name);
            Assert.Equal("Alice", PhotonNetwork.NickName);
            Assert.Equal("Alice", GlobalManager.Instance.ConfigManager.NetworkUserName);
            Assert.Equal("Atelier Nord", GlobalManager.Instance.ConfigManager.NetworkUserCompanyName); // typed with the new name
            // The password goes into the room's properties, listed in the lobby, beside the host's data entries (and the
            // users' colours and the session's contents that the room's network manager adds).
            Assert.Equal("1234", PhotonNetwork.CurrentRoom.CustomProperties["pw"]);
            Assert.Subset(PhotonNetwork.CurrentRoom.CustomProperties.Keys.Select(k => k.ToString()).ToHashSet(), new HashSet<string> { "pw", "cad", "pc", "rm", "loc" });
            Assert.StartsWith("[PointCloud Data]: OK", Object.FindObjectsOfType<TextMeshProUGUI>().Single(t => t.name == "consistencyText").text);
            Assert.Equal("Revue", launcher.RoomName);

            // A formation's networked part made in the room, with no view of its own to wait for, is ready to transmit at once.
            var formation = GlobalManager.Instance.PhotonNetworkManager.GetSpawnablePrefab().Instantiate(SerializableObjectTypes.Formation).GetComponent<FormationUnitSerializableObjectBehaviour>();
            bool ready = false;
            formation.OnReadyToTransmit += () => ready = true;
            EngineLoop.RunFrame();
            Assert.True(ready);
        }

        [Fact]
        public void ARoomIsJoinedOnlyByItsNameWithItsPasswordAndWhileNotFull()
        {
            PhotonNetworkLauncherBehaviour launcher = Launcher();
            m_fields["m_playerNameIf"].text = "Bob";
            m_fields["m_playerCompanyNameIf"].text = "Atelier Sud";
            // The rooms of other users, as the lobby lists them.
            launcher.OnRoomListUpdate(new List<RoomInfo>
            {
                new RoomInfo("Chantier", 4, 2, new Hashtable { { "pw", "abcd" } }),
                new RoomInfo("Pleine", 2, 2, null),
            });

            void Join(string room, string password, string refusal)
            {
                m_fields["m_joinRoomNameIf"].text = room;
                m_fields["m_joinPasswordIf"].text = password;
                launcher.JoinRoom();
                EngineLoop.RunFrame();
                Assert.False(PhotonNetwork.InRoom);
                Assert.Contains(refusal, Notification());
            }

            Join("Chantier", "abce", "Invalid password");
            // The user's new name and company, typed together, are kept before the room is checked.
            Assert.Equal(("Bob", "Atelier Sud"), (GlobalManager.Instance.ConfigManager.NetworkUserName, GlobalManager.Instance.ConfigManager.NetworkUserCompanyName));
            Join("Pleine", "", "nombre de clients connectés maximum");
            Join("Atelier", "", "No room 'Atelier' exists");

            // A name the lobby already lists can't be taken by a new room.
            m_fields["m_createRoomNameIf"].text = "Chantier";
            launcher.CreateRoom();
            EngineLoop.RunFrame();
            Assert.False(PhotonNetwork.InRoom);
            Assert.Contains("already being used", Notification());
        }
    }
}
