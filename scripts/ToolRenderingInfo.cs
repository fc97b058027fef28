/*
 * Exposes one public Renderer field, m_boundingBoxRenderer, for other components to read.
 */
using UnityEngine;

public class ToolRenderingInfo : MonoBehaviour
{
    public Renderer m_boundingBoxRenderer;
}
