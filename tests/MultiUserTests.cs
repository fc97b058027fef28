/*
 * Tests two parts of the multi-user session. The data check compares the data entries the host
 * publishes in the room's properties with the local DataConsistancyManager list and writes a
 * per-kind report into ConsistencyCheck's text. The transform view carries a networked object's
 * pose through a PhotonStream to another user's copy. Send serializes the owner's view into a
 * writing stream and Receive feeds those values to the copy's view through a reading stream, so no
 * real network round trip is needed. Each scene test disconnects first so Photon state left by an
 * earlier test cannot leak in.
 */
using System.Collections.Generic;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Pun;
using Script.General.Managers;
using Script.Network.Photon;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The room's data check: a participant compares the data entries the host published with its
    /// own (DataConsistancyManager's list) and reports, per kind of data, what is missing,
    /// superfluous or different.
    /// </summary>
    public class MultiUserTests
    {
        /// <summary>
        /// Builds an entry with only its kind, name and size set; the state is undefined and the
        /// other two numbers are zero.
        /// </summary>
        private static DataConsistencyStruct Entry(ConsistencyDataType type, string name, long size) =>
            new DataConsistencyStruct(0, type, ConsistencyDataState.STATE_UNDEFINED, name, size, 0);

        [Fact]
        public void AParticipantReportsTheDataItLacksHasMoreOfOrHasOtherwise()
        {
            EngineLoop.Reset();
            PhotonNetwork.Disconnect();
            GlobalManager global = MainScene.Build();
            global.DataConsistanceManager.m_dataConsistencyList.AddRange(new[]
            {
                Entry(ConsistencyDataType.DATA_SIOC, "site.sioc", 100),
                Entry(ConsistencyDataType.DATA_CAD, "pump.obj", 12),
                Entry(ConsistencyDataType.DATA_CAD, "extra.obj", 5),
            });
            // The network launcher's data check, and the text it reports in.
            var check = Object.FindObjectOfType<ConsistencyCheck>();
            // The report text is a private field, read by reflection.
            var text = (TextMeshProUGUI)typeof(ConsistencyCheck).GetField("m_consistencyText", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(check);
            // A frame runs so the check's start-up has run before the compare.
            EngineLoop.RunFrame();

            // The host holds site.sioc with the same size, pump.obj at 10 where the local list has
            // 12, and valve.obj, which is not in the local list. The local list also has
            // extra.obj, which the host lacks. The "name" entry is not a data list, and the report
            // still matches.
            var room = new Hashtable
            {
                { "pc", new List<DataConsistencyStruct> { Entry(ConsistencyDataType.DATA_SIOC, "site.sioc", 100) } },
                { "cad", new List<DataConsistencyStruct> { Entry(ConsistencyDataType.DATA_CAD, "pump.obj", 10), Entry(ConsistencyDataType.DATA_CAD, "valve.obj", 3) } },
                { "name", "not data" },
            };
            check.GetRoomConsistencyValuesAndCompare(room);

            // The differing model is listed from both sides (its two sizes).
            Assert.StartsWith("[PointCloud Data]: OK\n" +
                              "[3DModels Data]: KO\n  >MANQUANT:\n    -Nom :valve.obj\n  >SUPPLEMENTAIRE:\n    -Nom :extra.obj\n  >DIFFERENT:\n    -Nom :pump.obj\n",
                              text.text);
            // Kinds with no entry on either side are reported as NO Datas.
            Assert.EndsWith("[LocatorPlan Data]: NO Datas\n[Room Data]: NO Datas\n", text.text);
        }

        [Fact]
        public void ANetworkedObjectsTransformReachesTheOtherUsersCopyThroughItsStream()
        {
            EngineLoop.Reset();
            PhotonNetwork.Disconnect();
            var prefab = new GameObject("Board", typeof(PhotonView), typeof(MeetingTransformView));
            // The prefab is kept inactive and registered in the prefab pool's cache under "Board",
            // so PhotonNetwork.Instantiate builds the board from it.
            prefab.SetActive(false);
            PhotonNetwork.PrefabPool.ResourceCache["Board"] = prefab;
            PhotonNetwork.ConnectUsingSettings();
            PhotonNetwork.CreateRoom("Review");
            GameObject board = PhotonNetwork.Instantiate("Board", new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0));
            // The other user's copy, which this client does not control.
            var copy = Object.Instantiate(prefab);
            copy.SetActive(true);
            EngineLoop.RunFrame();
            var copyView = copy.GetComponent<PhotonView>();
            // Takeover lets TransferOwnership move the copy to another actor number (local plus
            // 100), so this client does not control the copy and its view takes in received state.
            copyView.OwnershipTransfer = OwnershipOption.Takeover;
            copyView.TransferOwnership(PhotonNetwork.LocalPlayer.ActorNumber + 100);

            // The first state received is applied at once: the copy jumps to (1, 2, 3) with a yaw
            // of 90 degrees.
            Receive(copy, Send(board));
            Assert.Equal(new Vector3(1, 2, 3), copy.transform.position);
            Assert.Equal(90f, copy.transform.eulerAngles.y, 3);

            // Later states are eased into over the following frames.
            board.transform.position = new Vector3(5, 2, 3);
            Receive(copy, Send(board));
            // A later state is not applied at once; after 120 frames the copy must be within 0.01
            // of (5, 2, 3).
            Assert.Equal(new Vector3(1, 2, 3), copy.transform.position);
            for (int i = 0; i < 120; i++)
                EngineLoop.RunFrame();
            Assert.True(Vector3.Distance(new Vector3(5, 2, 3), copy.transform.position) < 0.01f);
            PhotonNetwork.Disconnect();
        }

        private static object[] Send(GameObject networked)
        {
            // A writing stream (true) gathers the values the view sends; ToArray turns them into
            // the data a receiver reads.
            var stream = new PhotonStream(true, null);
            networked.GetComponent<MeetingTransformView>().OnPhotonSerializeView(stream, default);
            return stream.ToArray();
        }

        private static void Receive(GameObject copy, object[] data) =>
            copy.GetComponent<MeetingTransformView>().OnPhotonSerializeView(new PhotonStream(false, data), default);

        [Fact]
        public void EntriesMatchByKindAndNameThenBySize()
        {
            // Both sides have a "u" entry of undefined kind, and an "a" entry of different kinds.
            var host = new List<DataConsistencyStruct> { Entry(ConsistencyDataType.DATA_ROOM, "a", 1), Entry(ConsistencyDataType.DATA_UNDEFINED, "u", 1) };
            var local = new List<DataConsistencyStruct> { Entry(ConsistencyDataType.DATA_LOCATOR, "a", 1), Entry(ConsistencyDataType.DATA_UNDEFINED, "u", 1) };

            // Each result entry is reduced to its kind and state, in the order the method returns
            // them.
            var states = ConsistencyCheck.CheckConsistencyDatas(host, local).ConvertAll(e => (e.dataType, e.dataState));

            // Same-named entries of different kinds do not match, and identical undefined entries
            // are not matched either. The host's unmatched entries come first as missing, then the
            // local ones as superfluous.
            Assert.Equal(new[]
            {
                (ConsistencyDataType.DATA_ROOM, ConsistencyDataState.STATE_MISSING),
                (ConsistencyDataType.DATA_UNDEFINED, ConsistencyDataState.STATE_MISSING),
                (ConsistencyDataType.DATA_LOCATOR, ConsistencyDataState.STATE_SUPERFLUOUS),
                (ConsistencyDataType.DATA_UNDEFINED, ConsistencyDataState.STATE_SUPERFLUOUS),
            }, states);
        }
    }
}
