/*
 * Drives the video viewer tool through the main scene. Each test builds a fresh scene, opens the
 * tool and finds its screen, list, slider and title by child name. It then imports files through
 * the FileLoaderManager and advances the engine loop a frame at a time so the viewer can react.
 * The player is given a 25 fps, 20 s clip, so that seeking and end-of-clip behaviour work with
 * fixed numbers.
 */
using System;
using System.Reflection;
using Script.General.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>
    /// The video viewer of imported documents behind the licence gate: its list of imported videos, its
    /// media controls and the (stand-in) decoder they drive.
    /// </summary>
    public class VideoTests : IDisposable
    {
        private const string Path = @"C:\Imports\site visit.mp4";
        private readonly GlobalManager m_global;
        private readonly VideoPlayerBehaviour m_viewer;
        private readonly MediaPlayerBehaviour m_media;
        private VideoPlayer m_video;
        private Slider m_slider;
        private TextMeshPro m_title;
        private GameObject m_screen, m_list;
        private Transform m_content;

        public VideoTests()
        {
            // xUnit runs this constructor again for every test, so the loop and singletons are
            // reset before the scene is built and no state from an earlier test carries over.
            EngineLoop.Reset();
            PlayerTests.ForgetSingletons();
            m_global = MainScene.Build();
            // The static instance points at this scene's manager for the length of one test;
            // Dispose clears it again afterwards.
            FileLoaderManager.Instance = m_global.FileLoaderManager;
            m_viewer = ToolBoxTests.OpenTool<VideoPlayerBehaviour>("Video");
            m_video = m_viewer.GetComponent<VideoPlayer>();
            // Every part of the viewer is looked up by child name, so renaming a child breaks
            // every test here.
            m_screen = m_viewer.transform.Find("screen").gameObject;
            m_list = m_viewer.transform.Find("secondaryScreenGameObject").gameObject;
            m_content = m_list.transform.Find("contentTransform");
            m_slider = m_viewer.transform.Find("slider").GetComponent<Slider>();
            m_title = m_viewer.transform.Find("videoTitle").GetComponent<TextMeshPro>();
            m_media = m_viewer.GetMediaPlayer();
            // The clip as the decoder reads it.
            m_video.frameRate = 25f;
            // The 20 s length sets the slider's maximum and the end-of-clip timing checked below.
            m_video.length = 20d;
        }

        public void Dispose() => FileLoaderManager.Instance = null;

        /// <summary> The imported video chosen in the viewer's list. </summary>
        private void ChooseImportedVideo()
        {
            // Adding the path and running a frame lets the list build its entry. Assert.Single
            // fails unless exactly one entry exists, and the second frame lets the chosen video
            // load.
            m_global.FileLoaderManager.ImportedVideoPath.Add(Path);
            EngineLoop.RunFrame();
            Assert.Single(m_content.GetComponentsInChildren<NameGroupVideo>()).LoadNewVideo();
            EngineLoop.RunFrame();
        }

        [Fact]
        public void AnImportedVideoChosenInTheListIsShownOnTheScreenAndPlays()
        {
            ChooseImportedVideo();
            // The title is the file name alone, without the folder part of Path.
            Assert.Equal((VideoSource.Url, Path, "site visit.mp4"), (m_video.source, m_video.url, m_title.text));
            // The slider's range is the clip length, 20 s.
            Assert.Equal(20f, m_slider.maxValue);
            Assert.True(m_screen.activeSelf);
            Assert.False(m_list.activeSelf);
            // Assert.Same checks that the screen shows the player's own render texture object.
            Assert.Same(m_video.targetTexture, m_screen.GetComponent<RawImage>().texture);
            m_media.StartPlaying();
            Assert.True(m_video.isPlaying);
        }

        [Fact]
        public void AtItsEndTheVideoIsRewoundAndOfferedAgain()
        {
            ChooseImportedVideo();
            // Seeking to 19.5 s leaves 0.5 s of the 20 s clip, which the 60 frames below run past.
            m_slider.value = 19.5f;
            m_viewer.SetSliderTimeByClicking();
            m_media.StartPlaying();
            EngineLoop.RunFrames(60);
            Assert.False(m_video.isPlaying);
            Assert.True(m_video.isPrepared);
            // At the end the player stops but stays prepared and is rewound to 0. The media state
            // returns to Initialized and the play button shows again.
            Assert.Equal(0d, m_video.time);
            Assert.Equal(MediaPlayerBehaviour.State.Initialized, m_media.GetCurrentState());
            Assert.True(m_media.m_playButton.activeSelf);
        }

        [Fact]
        public void TheListFollowsTheImportsAndAHiddenViewerIgnoresAVideo()
        {
            m_global.FileLoaderManager.ImportedVideoPath.Add(@"C:\Imports\a.mp4");
            EngineLoop.RunFrame();
            m_global.FileLoaderManager.ImportedVideoPath.Add(@"C:\Imports\b.avi");
            EngineLoop.RunFrame();
            // Each import followed by a frame adds one entry, so two imports give two entries.
            Assert.Equal(2, m_content.GetComponentsInChildren<NameGroupVideo>().Length);

            m_viewer.DisplayListImportedVideos();
            Assert.True(m_list.activeSelf);
            Assert.False(m_screen.activeSelf);
            // Going back to the list pauses the media.
            Assert.Equal(MediaPlayerBehaviour.State.Paused, m_media.GetCurrentState());

            m_viewer.gameObject.SetActive(false);
            // With the viewer inactive, the new URL is not applied, so the player's url stays
            // null.
            m_viewer.SetUrlVideo(Path);
            EngineLoop.RunFrame();
            Assert.Null(m_video.url);
        }
    }
}
