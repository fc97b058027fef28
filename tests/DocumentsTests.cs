using System;
using System.IO;
using System.Linq;
using Script.General.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.SegmentationTests;
using static Tests.SessionLibraryTests;

namespace Tests
{
    /// <summary>Documents imported into the session, listed and shown on the tablet.</summary>
    public class DocumentsTests : IDisposable
    {
        private GlobalManager m_program;

        public void Dispose()
        {
            if (m_program != null) SessionLibraryTests.DeleteSessionFolder(m_program, m_program.SessionManager.GetCurrentDE());
            LeaveNoManagers();
        }

        [Fact]
        public void ImportedVideosAreListedOnTheTabletAndTheChosenOneIsPlayed()
        {
            GlobalManager program = m_program = StartWithoutProject();
            string imported = program.SessionManager.GetImportedDocumentsFolder();
            string tour = Path.Combine(imported, "site tour.mp4"), valve = Path.Combine(imported, "valve.avi");
            File.WriteAllBytes(tour, new byte[0]);
            File.WriteAllBytes(valve, new byte[0]);
            m_program = StartWithoutProject(); // the next start's file loader reads them; the scene's input manager has the media keys

            // The video tablet as its prefab holds it, with its player's controls and the prefab of its name rows.
            NameGroupVideo row = Prefab<NameGroupVideo>("Name");
            MediaPlayerBehaviour controls = Prefab<MediaPlayerBehaviour>("Controls");
            VideoPlayerBehaviour tablet = Prefab<VideoPlayerBehaviour>("Video tablet", ("m_nameGroupPrefab", row.gameObject), ("m_mediaPlayer", controls),
                ("m_contentTransform", new GameObject("Videos").transform), ("m_renderTexture", new RenderTexture(16, 9, 0)),
                ("m_screen", new GameObject("Screen", typeof(RectTransform), typeof(RawImage))));
            tablet.transform.SetParent(null);
            EngineLoop.RunFrame();

            NameGroupVideo[] rows = tablet.GetInstancedGroups().Select(group => group.GetComponent<NameGroupVideo>()).ToArray();
            Assert.Equal(new[] { tour, valve }, rows.Select(name => name.GetPath()).OrderBy(path => path));
            rows.Single(name => name.GetPath() == valve).LoadNewVideo();
            EngineLoop.RunFrame();
            Assert.Equal(valve, tablet.GetVideoPlayer().url);
            Assert.True(tablet.GetVideoPlayer().isPrepared);
        }
    }
}
