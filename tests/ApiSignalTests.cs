using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Script.GalmeNoAPI;
using Script.General.Managers;
using Script.IHM;
using Script.Licensing.Cryptlex;
using Script.Network.Voice;
using Script.ViSuAPI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ViSuSerializing;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>
    /// The external API's connection menu and its signals: the menu's connect button is refused
    /// while the licence has no API flag; behind the gate the listener takes the address typed in
    /// the menu, the menu follows the connection, and a signal button of the scene sends its code
    /// to the connected client.
    /// </summary>
    public class ApiSignalTests : IDisposable
    {
        private readonly APIManager m_api;
        private readonly APIConnectionMenu m_menu;
        private TcpClient m_client;

        public ApiSignalTests()
        {
            EngineLoop.Reset();
            PlayerTests.ForgetSingletons();
            GlobalManager global = MainScene.Build();
            typeof(NotificationManager).GetField("_notificationManager", BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, new NotificationManager(false, null));
            global.Library3dManager.SpecialLibraryLoaded = true;
            m_api = global.APIManager;
            m_api.Initialize();
            var workspace = new ApiWorkspace();
            workspace.Initialize("Session", null);
            workspace.ApiObjectHolder = new GameObject("Session");
            m_api.CurrentApiWorkspace = workspace;
            m_menu = Menu();
        }

        public void Dispose()
        {
            m_client?.Close();
            m_api.CloseConnection();
            LaunchingBehaviour.OnEndInitialLoadingAction -= m_menu.CheckAPILicense;
            SessionLibraryTests.LeaveNoManagers();
            EngineLoop.Reset();
            typeof(LicenseGlobalManager).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }

        /// <summary> The connection tab as the menu's prefab holds it: address inputs, connect and disconnect buttons. </summary>
        private static APIConnectionMenu Menu()
        {
            return Make<APIConnectionMenu>("API connection menu", menu =>
            {
                foreach (string field in new[] { "m_connectButton", "m_disconnectButton", "m_gestionMenuGo", "m_bibliothequeMenuGo", "m_creationMenuGo" })
                    Set(menu, field, Make<Button>(field, b => b.targetGraphic = b.gameObject.AddComponent<Image>(), menu.transform));
                Set(menu, "m_ipInput", Make<TMP_InputField>("Ip", null, menu.transform));
                Set(menu, "m_portInput", Make<TMP_InputField>("Port", null, menu.transform));
                Set(menu, "m_connectionStatus", Make<Image>("Status", null, menu.transform));
                Set(menu, "m_apiPathDisplay", Make<TextMeshProUGUI>("Library path", null, menu.transform));
                foreach (string field in new[] { "m_accessiblePanel", "m_nonAccessiblePanel", "m_objectCreatedContent", "m_libraryContent" })
                {
                    var go = new GameObject(field);
                    go.transform.SetParent(menu.transform, false);
                    Set(menu, field, go);
                }
            });
        }

        private static T Get<T>(object target, string name) =>
            (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

        private void RunFramesUntil(Func<bool> done) => ApiTests.RunFramesUntil(m_api, done);

        [Fact]
        public void TheMenuListensBehindTheGateAndASignalOfTheSceneSendsItsCodeToTheClient()
        {
            EngineLoop.RunFrame();
            Button connect = Get<Button>(m_menu, "m_connectButton"), disconnect = Get<Button>(m_menu, "m_disconnectButton");
            connect.onClick.AddListener(m_menu.StartListenerViaButton);
            disconnect.onClick.AddListener(m_menu.CloseConnection);
            TMP_InputField ip = Get<TMP_InputField>(m_menu, "m_ipInput"), port = Get<TMP_InputField>(m_menu, "m_portInput");
            ip.text = "127.0.0.1";
            port.text = ApiTests.FreePort().ToString();

            // The licence stand-in gives no API flag: the button tells so and nothing listens.
            connect.onClick.Invoke();
            Assert.False(m_api.IsListening);
            var notices = Get<Queue<NotificationBehaviour.NotificationStruct>>(NotificationManager.Get(), "m_pileOfNotification");
            Assert.Equal(LocalizationUtil.GetLocalizedString("Licence", "NoAPILicence"), Assert.Single(notices).Text);

            // Behind the gate, the listener takes the typed address as the button would.
            m_api.StartListener(ip.text, int.Parse(port.text));
            m_client = new TcpClient();
            m_client.Connect(IPAddress.Loopback, int.Parse(port.text));
            m_client.ReceiveTimeout = 5000;
            RunFramesUntil(() => !connect.gameObject.activeSelf);
            Assert.True(disconnect.gameObject.activeSelf);
            Assert.False(ip.interactable);

            // A signal button of the scene's prefab, registered as the signal panel does.
            APISignal signal = UnityEngine.Object.Instantiate(GlobalManager.Instance.GetResources().APISignal).GetComponent<APISignal>();
            var confirmation = signal.GetComponentInChildren<ConfirmationWindowBehaviour>();
            m_api.RegisterNewObject(signal, m_api.CurrentApiWorkspace);
            signal.ToItem();
            signal.SetSignal("Pump start", "P_START", "Starts the pump");

            var reader = new BinaryReaderFromJava(m_client.GetStream());
            confirmation.BtnAccept();
            Assert.False(confirmation.gameObject.activeSelf);
            Assert.True(Message.ReadNext(reader, out Message sent));
            Assert.Equal("P_START", Assert.IsType<SignalMessage>(sent).Message);

            // A signal message from the client has no action in the program: it is answered false.
            var fromClient = new SignalMessage("P_START");
            fromClient.Write(new RvBinaryWriterToJava(m_client.GetStream()));
            RunFramesUntil(() => m_client.Available > 0);
            Assert.True(Message.ReadNext(reader, out Message answer));
            Assert.Equal(fromClient.ID, Assert.IsType<AnswerGeneralMessage>(answer).OriginalMessageId);
            Assert.False(((AnswerGeneralMessage)answer).Result);

            disconnect.onClick.Invoke();
            Assert.False(m_api.IsListening);
            Assert.True(connect.gameObject.activeSelf);
        }
    }
}
