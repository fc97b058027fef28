/*
 * Shows a named image and fits it inside the image area's size measured on wake, keeping the
 * texture's aspect ratio.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ImagePanelBehaviour : MonoBehaviour
{
    [SerializeField] private TMP_Text m_imageName;
    [SerializeField] private RawImage m_rawImage;

    private RectTransform m_imageRectTransform;
    private Vector2 m_defaultImageSize;

    public RawImage Image { get { return m_rawImage; } }

    private void Awake()
    {
        m_imageRectTransform = m_rawImage.rectTransform;
        m_defaultImageSize.x = m_imageRectTransform.rect.width;
        m_defaultImageSize.y = m_imageRectTransform.rect.height;
    }

    public void SetImageName(string imageName)
    {
        m_imageName.text = imageName;
    }

    public void SetCorrectImageRatio()
    {
        Texture texture = m_rawImage.texture;
        // Dividing both sides by the larger ratio fits the image in the box, for example a 400x200
        // box and an 800x200 texture give ratios 2 and 1, so the image becomes 400x100.
        float widthRatio = texture.width / m_defaultImageSize.x;
        float heightRatio = texture.height / m_defaultImageSize.y;

        float biggestRatio = Mathf.Max(widthRatio, heightRatio);

        m_imageRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, texture.width / biggestRatio);
        m_imageRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, texture.height / biggestRatio);
    }
}
