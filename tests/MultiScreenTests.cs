using System;
using System.Reflection;
using Script;
using Script.General.Managers;
using Script.IHM.Desktop;
using Script.Licensing.Cryptlex;
using Script.MultiScreen;
using Script.Tools;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The desktop tablets on several displays: the main scene's MultiScreenManager (started by the light pass) and a
    /// desktop tablet with its actions bar, on a machine with three displays plugged in. The monitors are counted and
    /// the cursor clipped through user32, which this OS does not have.
    /// </summary>
    public class MultiScreenTests : IDisposable
    {
        public MultiScreenTests()
        {
            PlayerTests.ForgetSingletons(inputManager: false);
            EngineLoop.Reset();
        }

        // The displays and the screen mode are the machine's: they are put back.
        public void Dispose()
        {
            Display.displays = new[] { Display.main };
            Screen.fullScreenMode = FullScreenMode.Windowed;
        }

        [Fact]
        public void ATabletSentToAnotherDisplayMovesIntoItsContainerOnTheCamerasGridAndComesBack()
        {
            GlobalManager global = MainScene.Build();
            EngineLoop.RunFrames(2);
            Display.displays = new[] { Display.main, new Display(), new Display() };
            var overlay = new GameObject("Desktop overlay", typeof(RectTransform));
            var tablet = new GameObject("Tablet", typeof(RectTransform), typeof(ResizablePanel));
            tablet.transform.SetParent(overlay.transform, false);
            // The actions bar with its screen menu closed.
            var dropdown = new GameObject("Screen dropdown", typeof(RectTransform)).AddComponent<TMP_Dropdown>();
            dropdown.gameObject.SetActive(false);
            var bar = EquipmentTests.Make<TabletActionsBar>("Actions bar", b =>
            {
                EquipmentTests.Set(b, "m_dropDownSwitchScreen", dropdown);
                EquipmentTests.Set(b, "m_contextualMenuGO", new GameObject("Contextual menu"));
            }, tablet.transform);
            bar.SetReferenceToDesktopTablet(tablet);

            // "Display 3" chosen: its container, one widest display's width along the grid, shows on display 2.
            bar.DropdownSwitchScreenValueChanged(2);
            var container = GameObject.Find("BRAVOVAN_MultiScreen_Root/ExtraDisplayCanvasContainer_2").GetComponent<ExtraDisplayCanvasContainer>();
            Assert.Same(container.GetContainerOutilsPanelHolder().transform, tablet.transform.parent);
            Assert.Equal(new Vector3(Screen.width, 0, 0), container.transform.localPosition);
            Assert.Equal(2, container.GetCameraOfDisplay().targetDisplay);
            Assert.Same(container.GetCameraOfDisplay(), MultiScreenManager.GetCameraBasedOnCurrentDisplay(null, tablet.GetComponent<ResizablePanel>()));
            // Two frames later the window goes exclusive full screen at the main display's size.
            EngineLoop.RunFrames(2);
            Assert.True(global.MultiScreenManager.MultiScreenModeIsOn);
            Assert.Equal(FullScreenMode.ExclusiveFullScreen, Screen.fullScreenMode);

            bar.DropdownSwitchScreenValueChanged(0);
            Assert.Same(overlay.transform, tablet.transform.parent);
            // Past the eighth display, nothing moves.
            bar.DropdownSwitchScreenValueChanged(8);
            Assert.Same(overlay.transform, tablet.transform.parent);
            // Opening the screen menu lists the monitors through user32: here the call is missing, and nothing in the code catches it.
            Assert.Throws<DllNotFoundException>(bar.BtnOpenContextualMenu);
        }
    }
}
