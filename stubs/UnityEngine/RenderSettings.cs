// Stand-in for UnityEngine.RenderSettings (the Unity engine is not here): the scene's lighting and sky settings are kept; nothing is rendered.
namespace UnityEngine
{
    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static Color ambientLight { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
    }
}
