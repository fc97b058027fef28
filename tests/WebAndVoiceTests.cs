using System;
using System.Linq;
using System.Reflection;
using Script;
using Script.General.Managers;
using Script.Interaction.SelectionSystem.Raycast;
using Script.Licensing.Cryptlex;
using UnityEngine;
using UnityEngine.Windows.Speech;
using Valve.VR;
using Valve.VR.InteractionSystem;
using VS.Interaction;
using Vuplex.WebView;
using Xunit;

namespace Tests
{
    /// <summary>The web tablet over the web view stand-in, and the voice commands of the grammar that ships in StreamingAssets.</summary>
    public class WebAndVoiceTests : IDisposable
    {
        public WebAndVoiceTests()
        {
            EngineLoop.Reset();
            PlayerTests.ForgetSingletons();
            PlayerTests.ForgetPlayerEvents();
        }

        public void Dispose() => PlayerTests.ForgetPlayerEvents();

        [Fact]
        public void TheTabletOpensTheHomePageAndItsUrlBarLoadsAnAddressOrSearchesForTheWordsTyped()
        {
            GlobalManager global = MainScene.Build();
            var main = new GameObject("Main web view", typeof(RectTransform)).AddComponent<CanvasWebViewPrefab>();
            var urlBar = new GameObject("Url bar", typeof(RectTransform));
            WebTabletController tablet = EquipmentTests.Make<WebTabletController>("Web tablet", t =>
            {
                EquipmentTests.Set(t, "m_mainWebView", main);
                EquipmentTests.Set(t, "m_urlParent", urlBar);
            });
            EngineLoop.RunFrame();
            IWebView page = main.WebView;
            Assert.Equal(global.ConfigManager.DefaultWebUrl, page.Url);
            var controls = urlBar.GetComponentInChildren<CanvasWebViewPrefab>();
            Assert.Equal(2f, main.Resolution);

            // The URL bar's page posts what was typed: an address is loaded, other words are searched for.
            controls.PostMessageFromPage("vanne DN50 à opercule");
            Assert.Equal("https://www.google.com/search?q=vanne%20DN50%20%C3%A0%20opercule", page.Url);
            controls.PostMessageFromPage("https://example.org/notice.pdf");
            Assert.Equal("https://example.org/notice.pdf", page.Url);
            controls.PostMessageFromPage("GO_BACK");
            Assert.StartsWith("https://www.google.com/search?q=", page.Url);
            tablet.OnForwardPressed();
            Assert.Equal("https://example.org/notice.pdf", page.Url);
            tablet.OnHomePagePressed();
            tablet.OnBackPressed();
            Assert.Equal("https://example.org/notice.pdf", page.Url);

            // The zoom keeps the page's resolution between 0.5 and 5.
            for (int i = 0; i < 5; i++) tablet.OnZoomInPressed();
            Assert.Equal(0.5f, main.Resolution);
            for (int i = 0; i < 12; i++) tablet.OnZoomOutPressed();
            Assert.Equal(5f, main.Resolution);
        }

        [Fact]
        public void TheVrHandRayPressingThePageClicksItWhereItPointsAndDraggingWhilePinchedScrollsIt()
        {
            MainScene.Build();
            VSPlayer player = VSPlayer.Instance;
            EquipmentTests.Set(player, "m_currentCameraMode", 0);
            EquipmentTests.Set(player, "m_initializationState", 3);
            InputManager input = InputManager.Instance;
            // The right hand, turned to point ahead (along its right axis, where it casts for the UI layer).
            var hand = (VSHand)player.rightHand;
            hand.transform.rotation = Quaternion.Euler(0f, -90f, 0f);
            // The tablet's page, 1 m x 0.6 m (100 x 60 canvas units), 1 m ahead at 1.5 m high.
            var main = new GameObject("Main web view", typeof(RectTransform)).AddComponent<CanvasWebViewPrefab>();
            WebTabletController tablet = EquipmentTests.Make<WebTabletController>("Web tablet", t =>
            {
                EquipmentTests.Set(t, "m_mainWebView", main);
                EquipmentTests.Set(t, "m_urlParent", new GameObject("Url bar", typeof(RectTransform)));
            });
            EquipmentTests.Make<PageWebController>("Web page", p =>
            {
                p.tag = "VR_IHM";
                p.gameObject.layer = LayerMask.NameToLayer("UI");
                p.gameObject.AddComponent<BoxCollider>().size = new Vector3(100f, 60f, 1f);
                p.transform.SetPositionAndRotation(new Vector3(0f, 1.5f, 1f), Quaternion.identity);
                p.transform.localScale = Vector3.one * 0.01f;
                EquipmentTests.Set(p, "m_mainWebView", main);
                EquipmentTests.Set(p, "m_webTabletController", tablet);
            });
            hand.transform.position = new Vector3(0.25f, 1.65f, 0f);
            EngineLoop.RunFrames(2);
            tablet.OnUrlPressed();

            // The trigger pressed with the ray a quarter up and right of the page's centre clicks there,
            // from the page's top left; the keyboard then types into the page, not the URL bar.
            input.Grab.SetStatePowerwall(SteamVR_Input_Sources.RightHand, true);
            EngineLoop.RunFrame();
            var page = (CanvasWebViewPrefab.BlankWebView)main.WebView;
            Vector2 click = Assert.Single(page.Clicks);
            Assert.Equal(0.75f, click.x, 4);
            Assert.Equal(0.25f, click.y, 4);
            Assert.False(tablet.m_urlPressed);

            // Held past 0.2 s, the pinch drags the page: 10.5 units right and 5.5 up scroll it by whole
            // units, the horizontal way inverted.
            EngineLoop.RunFrames(15);
            hand.transform.position += new Vector3(0.105f, 0.055f, 0f);
            EngineLoop.RunFrames(2);
            Assert.Equal(new Vector2Int(-10, 5), page.Scrolled);

            // Released, the drag ends: moving back scrolls no more.
            input.Grab.SetStatePowerwall(SteamVR_Input_Sources.RightHand, false);
            EngineLoop.RunFrame();
            hand.transform.position -= new Vector3(0.105f, 0.055f, 0f);
            EngineLoop.RunFrames(2);
            Assert.Equal(new Vector2Int(-10, 5), page.Scrolled);
            Assert.Single(page.Clicks);
        }

        [Fact]
        public void TheVrHandTouchingThePageDragsItWhilePinchedAndNoMoreOnceReleased()
        {
            MainScene.Build();
            VSPlayer player = VSPlayer.Instance;
            EquipmentTests.Set(player, "m_currentCameraMode", 0);
            EquipmentTests.Set(player, "m_initializationState", 3);
            // The tablet's page, 1 m x 0.6 m (100 x 60 canvas units), 1 m ahead at 1.5 m high; the right hand touches its centre.
            var main = new GameObject("Main web view", typeof(RectTransform)).AddComponent<CanvasWebViewPrefab>();
            EquipmentTests.Make<PageWebController>("Web page", p =>
            {
                p.gameObject.AddComponent<BoxCollider>().size = new Vector3(100f, 60f, 1f);
                p.transform.SetPositionAndRotation(new Vector3(0f, 1.5f, 1f), Quaternion.identity);
                p.transform.localScale = Vector3.one * 0.01f;
                EquipmentTests.Set(p, "m_mainWebView", main);
            });
            Hand hand = player.rightHand;
            hand.transform.position = new Vector3(0f, 1.5f, 1f);
            EngineLoop.RunFrames(10); // a hand looks for what it hovers every tenth of a second

            // Pinched and held past the first quarter second, the hand drags the page: 10.5 units right and
            // 5.5 up scroll it by whole units, the horizontal way inverted.
            InputManager.Instance.Grab.SetStatePowerwall(SteamVR_Input_Sources.RightHand, true);
            EngineLoop.RunFrames(2);
            System.Threading.Thread.Sleep(300);
            EngineLoop.RunFrames(2);
            hand.transform.position += new Vector3(0.105f, 0.055f, 0f);
            EngineLoop.RunFrames(2);
            var page = (CanvasWebViewPrefab.BlankWebView)main.WebView;
            Assert.Equal(new Vector2Int(-10, 5), page.Scrolled);

            // Released, the drag ends: moving back scrolls no more.
            InputManager.Instance.Grab.SetStatePowerwall(SteamVR_Input_Sources.RightHand, false);
            EngineLoop.RunFrame();
            hand.transform.position -= new Vector3(0.105f, 0.055f, 0f);
            EngineLoop.RunFrames(2);
            Assert.Equal(new Vector2Int(-10, 5), page.Scrolled);
        }

        [Fact]
        public void ASpokenCommandOfTheGrammarPutsThePlanTabletInFrontOfTheUserAndTakesItAway()
        {
            // The program's StreamingAssets, where the grammar ships (an earlier test may have pointed it elsewhere).
            string streamingAssets = Application.streamingAssetsPath;
            Application.streamingAssetsPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Data", "StreamingAssets");
            MainScene.Build();
            EngineLoop.RunFrame();
            VSPlayer player = VSPlayer.Instance;
            Transform head = player.hmdTransform;
            head.position = new Vector3(0f, 1.7f, 0f);
            var planTablet = new GameObject("Plan tablet");
            planTablet.SetActive(false);
            var voice = EquipmentTests.Make<GrammarRecognizerTest>("Voice commands", v => EquipmentTests.Set(v, "m_planTablet", planTablet));
            EngineLoop.RunFrame();
            try
            {
                PhraseRecognizer.Hear("commande plan on");
                Transform plan = player.transform.Cast<Transform>().Single(t => t.name.StartsWith("Plan tablet"));
                Assert.Equal(head.position + head.forward, plan.position);
                Assert.Equal(head.forward, plan.forward);

                // Without the wake word, or without its argument, nothing is done.
                PhraseRecognizer.Hear("plan off");
                PhraseRecognizer.Hear("commande plan");
                EngineLoop.RunFrame();
                Assert.True(plan != null);

                PhraseRecognizer.Hear("commande plan off");
                EngineLoop.RunFrame();
                Assert.True(plan == null);
            }
            finally
            {
                // Its recogniser stops listening.
                UnityEngine.Object.DestroyImmediate(voice.gameObject);
                Application.streamingAssetsPath = streamingAssets;
            }
        }
    }
}
