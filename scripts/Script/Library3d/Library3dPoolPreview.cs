/*
 * Renders a 200 by 200 preview texture of this object's hierarchy and wraps it in a sprite centred
 * on its pivot at 100 pixels per unit. It then deactivates the object.
 */
using VS.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Library3d
{
    public class Library3dPoolPreview : MonoBehaviour
    {
        public Sprite PoolPreview { get; private set; }

        public void InitializePoolPreview()
        {
            Texture2D texture2D = RuntimePreviewGenerator.GenerateModelPreview(transform, 200, 200, false);
            PoolPreview = Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f), 100.0f);
            gameObject.SetActive(false);
        }
    }
}
