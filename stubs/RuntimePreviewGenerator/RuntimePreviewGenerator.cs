// Stand-in for RuntimePreviewGenerator (model thumbnail asset, not here): it renders a model into a
// thumbnail; nothing is rendered here, so the thumbnail is a blank texture of the asked size.
using UnityEngine;

public static class RuntimePreviewGenerator
{
    public static Texture2D GenerateModelPreview(Transform model, int width, int height, bool shouldCloneModel) =>
        new Texture2D(width, height);
}
