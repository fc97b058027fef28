using UnityEngine;

namespace Script
{
    /// <summary>
    /// Frames a flat target (an info bubble's face) with an orthographic camera: the view is as high
    /// and as wide as the target, and the camera is centred on it from its bottom edge.
    /// </summary>
    public class ResizeCameraViewToFitObjectSize : MonoBehaviour
    {
        public BoxCollider m_targetSize;

        /// <param name="screenSize">Width and height of the face to frame.</param>
        /// <param name="offsetPosition">Offset of the face's bottom centre from the target's origin.</param>
        public void RefreshCameraViewSizeAndPosition(Vector3 screenSize, Vector3 offsetPosition)
        {
            Camera cam = GetComponent<Camera>();
            if (cam)
            {
                cam.orthographic = true;
                cam.orthographicSize = screenSize.y / 2f;
                cam.aspect = screenSize.x / screenSize.y;
            }
            transform.localPosition = new Vector3(offsetPosition.x, screenSize.y + offsetPosition.y, transform.localPosition.z);
        }
    }
}
