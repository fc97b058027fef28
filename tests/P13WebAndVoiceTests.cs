using System;
using System.Linq;
using System.Reflection;
using Script;
using Script.General.Managers;
using Script.Licensing.Cryptlex;
using UnityEngine;
using UnityEngine.Windows.Speech;
using Vuplex.WebView;
using Xunit;

namespace Tests
{
    /// <summary>The web tablet over the web view stand-in, and the voice commands of the grammar that ships in StreamingAssets.</summary>
    public class P13WebAndVoiceTests : IDisposable
    {
        public P13WebAndVoiceTests()
        {
            EngineLoop.Reset();
            foreach (Type singleton in new[] { typeof(NotificationManager), typeof(VSPlayer), typeof(LicenseGlobalManager), typeof(InputManager) })
                singleton.GetField(singleton == typeof(NotificationManager) ? "_notificationManager" : "_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            P13PlayerTests.ForgetPlayerEvents();
        }

        public void Dispose() => P13PlayerTests.ForgetPlayerEvents();

        [Fact]
        public void TheTabletOpensTheHomePageAndItsUrlBarLoadsAnAddressOrSearchesForTheWordsTyped()
        {
            GlobalManager global = new GameObject("GlobalManager").AddComponent<GlobalManager>();
            var main = new GameObject("Main web view", typeof(RectTransform)).AddComponent<CanvasWebViewPrefab>();
            var urlBar = new GameObject("Url bar", typeof(RectTransform));
            WebTabletController tablet = P03EquipmentTests.Make<WebTabletController>("Web tablet", t =>
            {
                P03EquipmentTests.Set(t, "m_mainWebView", main);
                P03EquipmentTests.Set(t, "m_urlParent", urlBar);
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
            var voice = P03EquipmentTests.Make<GrammarRecognizerTest>("Voice commands", v => P03EquipmentTests.Set(v, "m_planTablet", planTablet));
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
