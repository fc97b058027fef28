/*
 * Draws a panoramic image over the camera view as a full-screen post-process pass. Render takes a
 * property sheet, the camera and the loaded panorama data from the effect settings. It skips the
 * pass when the low-resolution index data is absent; otherwise it fills the shader inputs and
 * blits source to destination with shader pass 0. Shader property IDs are looked up once and
 * cached in static fields.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace Script.Pov
{
    public sealed class PovRenderer : PostProcessEffectRenderer<PovRenderPass>
    {
        public override void Render(PostProcessRenderContext context)
        {
            var (properties, c, loop) = settings.Extract(context);
            var panImg = loop.Img;
            var texArray = loop.TextureArray;
            var stationMatrix = panImg.Matrix;
            var lowResIndices = loop.ZTextureIndices;
            var lowResRows = panImg.Rows(false);
            var highResIndices = loop.TextureIndices;
            var highResRows = panImg.Rows(true);

            var drawHr = settings.drawHR.value;

            // The return comes before any material property is set or any blit is queued.
            if (!texArray || !lowResIndices || lowResRows <= 0)
            { // no data in the display
                return;
            }

            // When no high-res rows exist, a white texture and one row keep the shader inputs
            // valid; the high-res pass is switched off here.
            if (highResRows <= 0)
            {
                highResIndices = Texture2D.whiteTexture;
                highResRows = 1;
                drawHr = false;
            }

            var mat = properties.properties;
            mat.SetTexture(LowResTextureIndices, lowResIndices);
            mat.SetInt(LowResHorizontalSubs, lowResRows);

            // This uses Unity's object-to-bool conversion. The high-res pass stays on only if an
            // index texture exists. A null TextureIndices with rows above zero turns the pass off
            // and leaves the previous HighResTextureIndices binding untouched.
            drawHr &= highResIndices;
            if (highResIndices)
            {
                mat.SetTexture(HighResTextureIndices, highResIndices);
            }

            mat.SetInt(HighResHorizontalSubs, highResRows);
            mat.SetTexture(TextureArray, texArray);
            mat.SetInt(PixelsPerThumbSide, texArray.width);
            var projMat = c.projectionMatrix;
            // Zeroing [2,3] and [3,2] and setting [3,3] to 1 removes the terms that couple z and
            // w, so the matrix is affine. The TRS on the right shifts a clip-space input by minus
            // the unchanged [2,2] entry along z before the inverse of projection times view is
            // applied.
            projMat[2, 3] = projMat[3, 2] = 0;
            projMat[3, 3] = 1;
            projMat = Matrix4x4.Inverse(projMat * c.worldToCameraMatrix)
                      * Matrix4x4.TRS(new Vector3(0, 0, -projMat[2, 2]), Quaternion.identity, Vector3.one);
            mat.SetMatrix(CamToWorld, c.cameraToWorldMatrix);
            mat.SetMatrix(ClipToWorld, projMat);
            mat.SetMatrix(StationMatrix, stationMatrix.inverse);
            mat.SetColor(BgColor, c.backgroundColor);
            mat.SetFloat(BilinearFiltering, settings.blFilter.value ? 1f : 0f);
            // The grid and alpha settings are cast straight to float, while the two booleans are
            // sent as 0 or 1.
            mat.SetFloat(DrawGrid, (float)settings.drawGrid); 
            mat.SetFloat(DrawHr, drawHr ? 1f : 0f);
            mat.SetFloat(AlphaControl, (float)settings.alphaControl);

            // Both branches draw the same pass. The final BlitFullscreenTriangle argument is the
            // clear flag, so the camera named ToolCamera draws without clearing the destination
            // first.
            if (c.name == "ToolCamera")
            {
                RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, properties, 0, false);
            }
            else
            {
                RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, properties, 0, true);
            }
        }

        /// <summary>
        /// IDs built with nameof only work while the field name matches the shader property.
        /// Renaming one of these fields changes which property it writes. The underscored names and
        /// DrawHR use literal strings instead.
        /// </summary>
        private static readonly int LowResTextureIndices   = Shader.PropertyToID(nameof(LowResTextureIndices));
        private static readonly int LowResHorizontalSubs   = Shader.PropertyToID(nameof(LowResHorizontalSubs));
        private static readonly int HighResTextureIndices  = Shader.PropertyToID(nameof(HighResTextureIndices));
        private static readonly int HighResHorizontalSubs  = Shader.PropertyToID(nameof(HighResHorizontalSubs));
        private static readonly int TextureArray           = Shader.PropertyToID(nameof(TextureArray));
        private static readonly int PixelsPerThumbSide     = Shader.PropertyToID(nameof(PixelsPerThumbSide));
        private static readonly int CamToWorld             = Shader.PropertyToID("_CamToWorld");
        private static readonly int ClipToWorld            = Shader.PropertyToID("_ClipToWorld");
        private static readonly int StationMatrix          = Shader.PropertyToID("_StationMatrix");
        private static readonly int BgColor                = Shader.PropertyToID(nameof(BgColor));
        private static readonly int BilinearFiltering      = Shader.PropertyToID(nameof(BilinearFiltering));
        private static readonly int DrawGrid               = Shader.PropertyToID(nameof(DrawGrid));
        private static readonly int DrawHr                 = Shader.PropertyToID("DrawHR");
        private static readonly int AlphaControl           = Shader.PropertyToID(nameof(AlphaControl));
    }
}
