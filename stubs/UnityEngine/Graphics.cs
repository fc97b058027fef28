// Stand-in for UnityEngine.Graphics (the Unity engine is not here): the GPU drawing and copying calls; nothing is drawn.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip) { }
        public static void DrawProceduralNow(MeshTopology topology, int vertexCount, int instanceCount = 1) { }
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }
}
