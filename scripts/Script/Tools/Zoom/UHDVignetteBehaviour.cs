/*
 * Loads a vignette's material only while it is on screen. Awake gives the renderer a transparent
 * placeholder material. When the renderer becomes visible, a load keyed by the GameObject's name
 * starts with a fresh cancellation source, and its result replaces the placeholder. When the
 * renderer leaves view, the load is cancelled, the placeholder goes back, and the loaded material
 * is destroyed.
 */
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using VS.Util;

namespace Script.Tools.Zoom
{
    public class UHDVignetteBehaviour : MonoBehaviour
    {
        private bool m_inFrustum;
        private Material m_mat;
        [SerializeField] private Renderer m_myRenderer;
        [SerializeField] private bool debugMode;
        [SerializeField] private GameObject debugObject;
        private CancellationTokenSource m_stopTokenSrc;

        private void Awake()
        {
            m_mat = new Material(Shader.Find("Standard"));
            // Green with zero alpha, made transparent below, so the placeholder shows nothing
            // until a material is loaded.
            m_mat.color = new Color(0f, 1f, 0f, 0f);
            m_mat = m_mat.ChangeToTransparent();
            m_myRenderer.material = m_mat;
            debugObject.GetComponent<Renderer>().material = m_mat;
        }

        private async void OnBecameVisible()
        {
            m_inFrustum = true;
            m_stopTokenSrc = new CancellationTokenSource();
            string fileName = gameObject.name;

            try
            {
                await LoadImage(m_stopTokenSrc.Token);
            }
            catch (TaskCanceledException)
            {
                // A cancelled or failed load ends up here: the continuation runs only on
                // completion, so otherwise its task is cancelled and awaiting it throws
                // TaskCanceledException.
                Debug.LogWarning(fileName + " is undisplayed and so loading task has been cancelled.");
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e);
                throw;
            }
        }

        private async void OnBecameInvisible()
        {
            m_inFrustum = false;
            m_stopTokenSrc.Cancel();
            var mat = m_myRenderer.material;
            m_myRenderer.material = m_mat;
            // The material being replaced is destroyed only when it is not the placeholder, so the
            // placeholder stays usable.
            if (mat != m_mat)
                Destroy(mat);
        }

        private async Task LoadImage(CancellationToken stopToken)
        {
            // The continuation runs on the Unity thread through the current synchronization
            // context, and only when the load completes.
            await MagnifierRenderer.LoadVignetteMaterial(gameObject.name, stopToken).ContinueWith(
                mat =>
                {
                    if (mat != null)
                        m_myRenderer.material = mat.Result;
                }, stopToken, TaskContinuationOptions.OnlyOnRanToCompletion,
                TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
