// Stand-in for UnityEngine.Display (the Unity engine is not here): the displays of the machine: one,
// the host's screen, whose size is the Screen's.
namespace UnityEngine
{
    public class Display
    {
        public static Display main { get; } = new Display();
        public static Display[] displays { get; set; } = { main };

        public bool active { get; private set; } = true;
        public int systemWidth => Screen.width;
        public int systemHeight => Screen.height;
        public int renderingWidth => Screen.width;
        public int renderingHeight => Screen.height;

        public void Activate() => active = true;

        /// <summary>The position relative to the display it is on (x, y) and that display's index (z): all is on the main one.</summary>
        public static Vector3 RelativeMouseAt(Vector3 inputMouseCoordinates) => new Vector3(inputMouseCoordinates.x, inputMouseCoordinates.y, 0f);
    }
}
