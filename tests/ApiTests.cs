/*
 * Drives the external API end to end over a real loopback socket. The constructor resets the
 * engine loop, builds the main scene, gives the API manager a fresh workspace whose holder object
 * parents every copy, and connects a TcpClient on a free port. Send writes one message, flushes
 * it, pumps frames (manager update plus engine frame) until bytes are waiting, and then reads
 * exactly one answer, so each request must be answered before the next is sent. Answers are
 * matched to requests through OriginalMessageId, and created objects are looked up by their
 * returned ids in the workspace's NonModelApiDictionary. Dispose closes both ends of the
 * connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Script.General.Managers;
using Script.General.Project;
using Script.ViSuAPI;
using TMPro;
using UnityEngine;
using ViSuSerializing;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The external API behind the licence gate: the manager GlobalManager builds listens on this
    /// machine, and a client writing messages with RvBinaryWriterToJava gets objects created, moved
    /// and destroyed in the current workspace, with the answers the program sends. The manager is
    /// updated each frame as GlobalManager does once the gate is open.
    /// </summary>
    public class ApiTests : IDisposable
    {
        private readonly APIManager m_api;
        private readonly TcpClient m_client;
        /// <summary>
        /// The writer and the reader wrap the client's one network stream: requests go out through
        /// one and answers come back through the other, in lockstep.
        /// </summary>
        private readonly RvBinaryWriterToJava m_writer;
        private readonly BinaryReaderFromJava m_reader;

        public ApiTests()
        {
            // Reset before building anything, so this test's frames start from a fresh loop.
            EngineLoop.Reset();
            m_api = MainScene.Build().APIManager;
            m_api.Initialize();
            var workspace = new ApiWorkspace();
            workspace.Initialize("Session", null);
            // Every object the client creates is expected to be parented under this holder, as the
            // tests assert.
            workspace.ApiObjectHolder = new GameObject("Session");
            m_api.CurrentApiWorkspace = workspace;

            // Each test listens on its own port, found just before, so no test depends on a fixed
            // number being free.
            int port = FreePort();
            m_api.StartListener("127.0.0.1", port);
            m_client = new TcpClient();
            m_client.Connect(IPAddress.Loopback, port);
            // With a five-second receive timeout, a missing or truncated answer makes the
            // synchronous read throw instead of blocking the test forever.
            m_client.ReceiveTimeout = 5000;
            m_writer = new RvBinaryWriterToJava(m_client.GetStream());
            m_reader = new BinaryReaderFromJava(m_client.GetStream());
            // Nothing is sent until the manager, updated frame by frame, reports the client as
            // connected.
            RunFramesUntil(() => m_api.IsConnected);
        }

        public void Dispose()
        {
            m_client.Close();
            m_api.CloseConnection();
        }

        internal static int FreePort()
        {
            // Binding port zero lets the operating system choose an unused port; the probe is
            // stopped at once and only its number is kept for the real listener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void RunFramesUntil(Func<bool> done) => RunFramesUntil(m_api, done);

        /// <summary>Frames, the API manager running the messages received meanwhile, until the condition holds.</summary>
        internal static void RunFramesUntil(APIManager api, Func<bool> done)
        {
            // At most 200 rounds, each sleeping 5 ms, so about one second plus frame time; the
            // loop stops as soon as the condition holds.
            for (int i = 0; i < 200 && !done(); i++)
            {
                api.Update();
                EngineLoop.RunFrame();
                Thread.Sleep(5);
            }
            // A condition still false after the last round fails the test here instead of letting
            // it run on with a stale state.
            Assert.True(done());
        }

        private T Send<T>(Message message) where T : Message
        {
            message.Write(m_writer);
            m_client.GetStream().Flush();
            // This waits only for the first bytes of the answer; ReadNext then reads the whole
            // message, bounded by the receive timeout.
            RunFramesUntil(() => m_client.Available > 0);
            // Exactly one answer per request, and it must be of type T; a wrong kind, such as a
            // general false answer to a failed creation, fails the type assertion.
            Assert.True(Message.ReadNext(m_reader, out Message answer));
            return Assert.IsType<T>(answer);
        }

        [Fact]
        public void ClientCreatesMovesAndDestroysAnObjectOfTheScene()
        {
            // A scene object with one child, so the creation has to copy the whole hierarchy and
            // report both paths.
            var pump = new GameObject("Pump");
            new GameObject("Valve").transform.SetParent(pump.transform);

            var create = new CreateObjectMessage("Pump");
            var created = Send<AnswerCreateObjectMessage>(create);
            Assert.Equal(create.ID, created.OriginalMessageId);
            // Each created object comes with its scene path and its new id, root first, so the
            // first id is the copy of the root.
            Assert.Equal(new[] { "Pump", "Pump/Valve" }, created.ObjectsCreatedList.ConvertAll(t => t.Item1));
            long id = created.ObjectsCreatedList[0].Item2;
            GameObject copy = m_api.CurrentApiWorkspace.NonModelApiDictionary[id].GetGameObject();
            // The answer names a new object, not the original moved, and it sits under the
            // workspace holder.
            Assert.NotSame(pump, copy);
            Assert.Same(m_api.CurrentApiWorkspace.ApiObjectHolder.transform, copy.transform.parent);

            // Position, rotation in degrees and scale; only position and scale are compared below.
            var move = new UpdateTransformMessage(id, new System.Numerics.Vector3(1, 2, 3),
                new System.Numerics.Vector3(0, 90, 0), new System.Numerics.Vector3(2, 2, 2));
            var moved = Send<AnswerGeneralMessage>(move);
            Assert.Equal(move.ID, moved.OriginalMessageId);
            Assert.True(moved.Result);
            Assert.Equal(new Vector3(1, 2, 3), copy.transform.position);
            Assert.Equal(new Vector3(2, 2, 2), copy.transform.localScale);

            Assert.True(Send<AnswerGeneralMessage>(new DestroyObjectMessage(id)).Result);
            // Destruction takes effect on the next frame; only after it does the copy compare
            // equal to null through the engine's overloaded equality.
            EngineLoop.RunFrame();
            Assert.True(copy == null);
            Assert.False(m_api.CurrentApiWorkspace.NonModelApiDictionary.ContainsKey(id));
            // Only the copy is destroyed; the scene object it was made from remains.
            Assert.True(pump != null);
        }

        [Fact]
        public void AnObjectTheRoomsMasterMadeKeepsItsIdAndTheClientsNextObjectGetsANewOne()
        {
            new GameObject("Pump");
            // The client's first object takes some id n.
            long first = Send<AnswerCreateObjectMessage>(new CreateObjectMessage("Pump")).ObjectsCreatedList[0].Item2;
            // The master's copy comes under the id the master gave it, the one after the client's.
            m_api.ExecuteReceivedNetworkMessage(new CreateObjectMessage("Pump"), first + 1);

            // With n + 1 used by the master, the client's next id must skip it: for example 5 for
            // the client, 6 for the master, then 7.
            long next = Send<AnswerCreateObjectMessage>(new CreateObjectMessage("Pump")).ObjectsCreatedList[0].Item2;
            Assert.Equal(first + 2, next);
            // Three distinct objects, so no id was reused to overwrite another entry.
            Assert.Equal(3, m_api.CurrentApiWorkspace.NonModelApiDictionary.Values.Distinct().Count());
        }

        [Fact]
        public void ClientCopiesAProjectModelWhoseCopyStartsAndShowsNearTheUserAsTheModelDoes()
        {
            // A project whose models folder holds a pump shown only near the user, read as the program does behind the gate.
            string project = Directory.CreateTempSubdirectory("api-").FullName;
            Directory.CreateDirectory(Path.Combine(project, "DATA"));
            File.WriteAllText(Path.Combine(project, "DATA", "project.conf"), "CADPATH::absolute|<PROJECT_PATH>/CAD::BEHAVIOR_HOVERED_ONLY\n");
            ModelExchangeTests.BoxModel(Directory.CreateDirectory(Path.Combine(project, "CAD")).FullName, "pump");
            // The singleton program gets the project reader, then the display and 3D managers are
            // started in this order before frames run until the project's model data is loaded and
            // the first item's model exists.
            GlobalManager program = GlobalManager.Instance;
            program.ProjectReader = new ProjectReader(new DirectoryInfo(project));
            program.DisplayManager.Initialize();
            program.Manager3D.Run();
            program.Manager3D.Initialize();
            ModelExchangeTests.Frames(program, () => program.Manager3D.IsDoneLoadingProjectModelsData && program.Manager3D.GetProjectImportItems()[0].IsModelCreated());
            GameObject pump = program.Manager3D.GetProjectImportItems()[0].Holder;
            EngineLoop.RunFrames(3); // its gravity set, off

            // The client names the model by its path in the scene; the user comes near the copy.
            string path = pump.name;
            // The path is built from the model's name up through each ancestor, joined by '/',
            // until the parent is null; for example, model P under A under B gives B/A/P.
            for (Transform t = pump.transform.parent; t; t = t.parent) path = t.name + "/" + path;
            long id = Send<AnswerCreateObjectMessage>(new CreateObjectMessage(path)).ObjectsCreatedList[0].Item2;
            GameObject copy = m_api.CurrentApiWorkspace.NonModelApiDictionary[id].GetGameObject();
            // The player is moved onto the copy, so a copy that keeps the hovered-only behaviour
            // should enable its renderer.
            Script.VSPlayer.Instance.transform.position = copy.transform.position;
            // Inactive renderers are included because the part starts hidden.
            Renderer part = copy.GetComponentInChildren<Renderer>(true);
            // Console output is captured during the frames so the log can be searched afterwards;
            // the finally block restores it and deletes the project folder even if a frame throws.
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                for (int i = 0; i < 150 && !part.enabled; i++) { EngineLoop.RunFrame(); Thread.Sleep(10); } // the detection looks twice a second
            }
            finally { Console.SetOut(console); Directory.Delete(project, true); }
            Assert.True(part.enabled);
            // No console output written during those frames may mention GravityObject.
            Assert.DoesNotContain("GravityObject", log.ToString());
        }

        [Fact]
        public void ClientCreatesATextObjectWithItsTextAndSize()
        {
            // Position (4, 1, 2), text type MEDIUM and the text; for this type the size is
            // expected to be 200 by 200.
            var create = new CreateTextObjectMessage(new System.Numerics.Vector3(4, 1, 2), TextType.MEDIUM, "Valve V12 closed");
            var created = Send<AnswerCreateObjectMessage>(create);
            Assert.Equal(create.ID, created.OriginalMessageId);
            long id = created.ObjectsCreatedList[0].Item2;
            GameObject text = m_api.CurrentApiWorkspace.NonModelApiDictionary[id].GetGameObject();
            Assert.Equal("Valve V12 closed", text.GetComponentInChildren<TMP_Text>().text);
            Assert.Equal(new Vector3(4, 1, 2), text.transform.position);
            Assert.Equal(new Vector2(200, 200), text.GetComponent<RectTransform>().sizeDelta);
            Assert.Same(m_api.CurrentApiWorkspace.ApiObjectHolder.transform, text.transform.parent);
            // The creation was answered once, by the objects created: the next answer is the move's.
            var move = new UpdateTransformMessage(id, new System.Numerics.Vector3(0, 3, 0), default, new System.Numerics.Vector3(1, 1, 1));
            var moved = Send<AnswerGeneralMessage>(move);
            Assert.Equal(move.ID, moved.OriginalMessageId);
        }

        [Fact]
        public void ClientLinksAGaugeOfItsValueToAnObject()
        {
            // The tank's path is the name of a new top-level scene object, so creating it by that
            // name finds it.
            long tank = Send<AnswerCreateObjectMessage>(new CreateObjectMessage(new GameObject("Tank").name)).ObjectsCreatedList[0].Item2;

            // Parent id, limits 0 and 10, current value 2.5 and the title.
            var create = new CreatePhysicalColorGradientMessage(tank, 0, 10, 2.5f, "Level");
            long id = Send<AnswerCreateObjectMessage>(create).ObjectsCreatedList[0].Item2;

            var gauge = (GradientDataBehaviour)m_api.CurrentApiWorkspace.NonModelApiDictionary[id];
            Assert.Same(m_api.CurrentApiWorkspace.NonModelApiDictionary[tank].GetGameObject().transform, gauge.transform.parent);
            Assert.Equal("Level", gauge.Title);
            Assert.Equal(2.5f, gauge.CurrentValue);
            // The handle a quarter along the gauge, less its own width: (200 - 20) / 4.
            Assert.Equal(45f, gauge.transform.Find("Handle").GetComponent<RectTransform>().anchoredPosition.x);
            // A gauge whose limits are equal keeps its handle at the start.
            long flat = Send<AnswerCreateObjectMessage>(new CreatePhysicalColorGradientMessage(tank, 5, 5, 5, "Flat")).ObjectsCreatedList[0].Item2;
            var flatGauge = (GradientDataBehaviour)m_api.CurrentApiWorkspace.NonModelApiDictionary[flat];
            Assert.Equal(0f, flatGauge.transform.Find("Handle").GetComponent<RectTransform>().anchoredPosition.x);
            // The parent id 42 names no object in the workspace, so the answer is a general one
            // with Result false instead of a created-object answer.
            Assert.False(Send<AnswerGeneralMessage>(new CreatePhysicalColorGradientMessage(42, 0, 1, 0, "Nowhere")).Result);
        }

        [Fact]
        public void MessagesNamingNothingAreAnsweredFalseAndTheClientLeavingClosesTheConnection()
        {
            // A name matching no scene object and an id that was never registered each get a
            // general false answer.
            Assert.False(Send<AnswerGeneralMessage>(new CreateObjectMessage("Nowhere")).Result);
            Assert.False(Send<AnswerGeneralMessage>(new UpdateTransformMessage(42, default, default, default)).Result);
            Assert.False(Send<AnswerGeneralMessage>(new SensorDataMessage(42, "12 °C")).Result);

            bool disconnected = false;
            // The handler is subscribed before closing, so the disconnect raised while frames are
            // pumped is seen.
            m_api.OnAPIDisconnect += () => disconnected = true;
            m_client.Close();
            RunFramesUntil(() => disconnected);
            Assert.False(m_api.IsConnected);
        }

        [Fact]
        public void SensorValuesFromTheClientReachTheSensor()
        {
            // A sensor of the scene's prefab (its value label), registered as its panel does.
            var sensor = UnityEngine.Object.Instantiate(GlobalManager.Instance.GetResources().APISensorCube).GetComponent<APISensor>();
            var value = sensor.transform.Find("Value").GetComponent<TMP_Text>();
            // The sensor is registered directly with the manager, which returns the id the client
            // then addresses.
            long id = m_api.RegisterNewObject(sensor, m_api.CurrentApiWorkspace);

            Assert.True(Send<AnswerGeneralMessage>(new SensorDataMessage(id, "21 °C")).Result);
            Assert.Equal("21 °C", value.text);
        }

        [Fact]
        public void MetadataOfAnApiObjectAreKeptByName()
        {
            var created = Send<AnswerCreateObjectMessage>(new CreateObjectMessage(new GameObject("Tank").name));
            long id = created.ObjectsCreatedList[0].Item2;

            // A float metadata entry keyed by name; reading it back by the same key returns the
            // stored value.
            Assert.True(Send<AnswerGeneralMessage>(new UpdateMetadataMessage(id, "Level", MetadataType.FloatMetadata, 0.75f)).Result);

            Assert.Equal(0.75f, m_api.GetMetadata(id, "Level"));
        }
    }
}
