/*
 * Defines a full-screen post-processing effect that passes camera data and user settings to the
 * "Custom/EDL" shader and draws it after the post-processing stack. The settings class holds three
 * ranged floats and three debug toggles. Each frame the renderer reads them, sets them as shader
 * properties together with the clip planes, the field of view and eight sampling directions, and
 * then blits source to destination with shader pass 0. If the camera has no depth texture, the
 * renderer turns one on and skips drawing for that frame.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using static UnityEngine.Rendering.PostProcessing.PostProcessLayer;

/// <summary>
/// The PostProcess attribute links these settings to EDLRenderer, runs the effect after the stack,
/// lists it under "Custom/EDL" and allows it in the scene view.
/// </summary>
[Serializable]
[PostProcess(typeof(EDLRenderer), PostProcessEvent.AfterStack, "Custom/EDL", true)]
public sealed class EDLPostProcess : PostProcessEffectSettings {
    [Range(1f, 10f), Tooltip("Grayscale effect intensity.")]
    public FloatParameter radius = new FloatParameter { value = 2 };
    [Range(0.1f, 30f), Tooltip("exp scaling")]
    public FloatParameter expScale = new FloatParameter { value = 3 };
    [Range(1f, 10f), Tooltip("Linear scaling.")]
    public FloatParameter edlScale = new FloatParameter { value = 1 };
    public BoolParameter showDepth = new BoolParameter { value = false };
    public BoolParameter showEDL = new BoolParameter { value = false };
    public BoolParameter showNormals = new BoolParameter { value = false };
}

public sealed class EDLRenderer : PostProcessEffectRenderer<EDLPostProcess> {

    const int MAX_NEIGHBOURS = 8;

    public void Start()
    {
     }

    public override void Render(PostProcessRenderContext context)
    {
        var settings = this.settings;

        Camera cam = context.camera;
        if ((cam.depthTextureMode & DepthTextureMode.Depth) != DepthTextureMode.Depth)
        {
            // Depth mode is switched on here, but this frame is not drawn, so the shader only gets
            // a depth texture from the next frame on.
            cam.depthTextureMode |= DepthTextureMode.Depth;
            Debug.LogWarning("camera not in depth mode");
            return;
        }

        var sheet = context.propertySheets.Get(Shader.Find("Custom/EDL"));
        sheet.properties.SetFloat("_ZMin", cam.nearClipPlane);
        sheet.properties.SetFloat("_ZMax", cam.farClipPlane);
        sheet.properties.SetFloat("_Radius", settings.radius);
        sheet.properties.SetFloat("_ExpScale", settings.expScale);
        sheet.properties.SetFloat("_EdlScale", settings.edlScale);
        sheet.properties.SetInt("_ShowDepth", settings.showDepth ? 1 : 0);
        sheet.properties.SetInt("_ShowEDL", settings.showEDL ? 1 : 0);
        sheet.properties.SetInt("_ShowNormals", settings.showNormals ? 1 : 0);
        // X holds the camera's vertical field of view multiplied by the aspect ratio, and y holds
        // the vertical field of view itself, both in degrees.
        sheet.properties.SetVector("_Fov", new Vector4((float)cam.fieldOfView * cam.aspect, (float)cam.fieldOfView, 0, 0));

        Vector4[] neighbourAddress = new Vector4[MAX_NEIGHBOURS];
        for (int i = 0; i < MAX_NEIGHBOURS; i++)
        {
            // These are unit vectors spaced 45 degrees apart, so i = 2 gives (0, 1). Assigning a
            // Vector2 to a Vector4 sets z and w to 0.
            neighbourAddress[i] = new Vector2((float)Math.Cos(2 * i * Math.PI / MAX_NEIGHBOURS), (float)Math.Sin(2 * i * Math.PI / MAX_NEIGHBOURS));
        }

        sheet.properties.SetVectorArray("_NeighbourAddress", neighbourAddress);

        // Finally we need to blit it to the destination
        RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0, true);
    }

}
