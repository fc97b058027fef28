using UnityEngine;

public class OnRenderImageDelegate : MonoBehaviour
{
	public static OnRenderImageDelegate instance;

	void Awake()
	{
	}

	public delegate void RenderImageDelegate(RenderTexture src, RenderTexture dest, Camera c);
	public event RenderImageDelegate RenderImageEvent;

	/// <summary>
	/// When nothing is subscribed, src is copied to dest unchanged.
	/// </summary>
	public void OnRenderImage(RenderTexture src, RenderTexture dest)
	{
		if (RenderImageEvent != null)
		{
			// Listeners receive the camera so one handler can serve several cameras.
			RenderImageEvent( src, dest, GetComponent<Camera>());
		}
		else
		{
			Graphics.Blit(src, dest);
		}
	}
}
