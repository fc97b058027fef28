// Stand-in for Nova.Gesture (Nova UI library, not here): the gesture event types handed to handlers.
namespace Nova
{
    public static class Gesture
    {
        /// <summary>A click on a block.</summary>
        public struct OnClick { }
    }
}
