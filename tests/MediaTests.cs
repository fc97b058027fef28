using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>
    /// The video player behind the licence gate: its media player's controls drive the video,
    /// which the engine's decoder (a plain stand-in here) plays.
    /// </summary>
    public class MediaTests
    {

        [Fact]
        public void TheVideoPlayerPlaysPausesShowsItsTimeAndStepsBackHalfASecondOfFramesEachHalfSecondInReverse()
        {
            EngineLoop.Reset();
            PlayerTests.ForgetSingletons();
            Script.General.Managers.GlobalManager global = MainScene.Build();
            global.FileLoaderManager.Initialize();

            // The video tablet: the media player's controls, the screen and the decoder.
            VideoPlayerBehaviour video = ToolBoxTests.OpenTool<VideoPlayerBehaviour>("Video");
            VideoPlayer decoder = video.GetComponent<VideoPlayer>();
            MediaPlayerBehaviour controls = video.GetMediaPlayer();
            Slider slider = video.transform.Find("slider").GetComponent<Slider>();
            TextMeshProUGUI shownTime = slider.transform.Find("timeStampTextUGUI").GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI shownLength = slider.transform.Find("timeMaximumTextUGUI").GetComponent<TextMeshProUGUI>();
            EngineLoop.RunFrame();

            // A 10-second clip at 24 frames a second, as the decoder reads it once prepared.
            decoder.frameRate = 24f;
            decoder.length = 10d;
            video.SetUrlVideo("C:\\Videos\\Pump start.mp4");
            EngineLoop.RunFrames(2);
            Assert.Equal(10f, slider.maxValue);
            Assert.Equal("Pump start.mp4", ((TextMeshPro)typeof(VideoPlayerBehaviour).GetField("m_videoTitle", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(video)).text);

            controls.StartPlaying();
            Assert.True(decoder.isPlaying);
            controls.PausePlaying();
            Assert.True(decoder.isPaused);

            // Moved to 5 s on the timeline, then played in reverse: paused, the frames go back.
            slider.value = 5f;
            video.SetSliderTimeByClicking();
            Assert.Equal(120, video.GetVideoCurrentFrame());
            EngineLoop.RunFrame();
            Assert.Equal(("0:05", "0:10"), (shownTime.text, shownLength.text));
            // A timeline on the video with only its slider assigned, as the script's header asks, shows that time too.
            var timeline = video.gameObject.AddComponent<TimelineBehaviour>();
            var timelineTime = new GameObject("Time", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            Set(timeline, "m_slider", slider);
            Set(timeline, "m_timeStampTextUGUI", timelineTime);
            EngineLoop.RunFrame();
            Assert.Equal("0:05", timelineTime.text);
            controls.UnPausePlaying();
            controls.SetBackward();
            Assert.True(video.Reverse);
            Assert.False(decoder.isPlaying);
            EngineLoop.RunFrames(31);
            Assert.Equal(120 - 12, video.GetVideoCurrentFrame());
            controls.SetFastBackward();
            EngineLoop.RunFrames(31);
            Assert.Equal(120 - 12 - 48, video.GetVideoCurrentFrame());

            // Forward again, the decoder plays and the frames stay where the decoder takes them.
            controls.SetForward();
            Assert.False(video.Reverse);
            Assert.True(decoder.isPlaying);
            EngineLoop.RunFrames(31);
            Assert.Equal(60, video.GetVideoCurrentFrame());
            SessionLibraryTests.LeaveNoManagers();
        }
    }
}
