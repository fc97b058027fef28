/*
 * Builds a cube of quads centred on the camera: each of the six faces holds a 12 by 12 grid of
 * prefab quads, all parented under one static object. A static loader resolves a vignette path
 * against the current station's zoom directory, reads the first file it finds by extension
 * priority, and wraps the texture in an unlit material. The loader rotates the shared cube, so the
 * cube has to be built before the first load. Each frame, Update moves the cube to the camera. It
 * shows the cube only in panoramic view mode, with a zoom directory present, a field of view of 16
 * or less and the rigidbody at rest. Miniature instances disable their camera and neither build
 * nor destroy the cube.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Script.Util;
using UnityEngine;

/// <summary>
/// Class MagnifierRenderer. Create the cube according to the numVignettesOnASide.
/// </summary>
public class MagnifierRenderer : MonoBehaviour
{
    /// <summary>
    /// With 12 per side, the cube holds 6 × 12 × 12 = 864 quads.
    /// </summary>
    private static readonly int m_numVignettesOnASide = 12;
    private static readonly int m_vignetteSize = 512;
    /// <summary>
    /// Replaced on every LoadVignetteMaterial call by the current station's zoom directory.
    /// </summary>
    private static FileSystemInfo m_zoomFolder = new DirectoryInfo("D:/Projets MS/OCLA_16x512/H_1P/zoom");
    /// <summary>
    /// Set by the loader; while it is false, Update keeps the cube hidden.
    /// </summary>
    private static bool m_areThereZoomPathInProject = true;

    /// <summary>
    /// The order must match DirectionsDir, because InitAllQuads casts each index of that array to
    /// this enum.
    /// </summary>
    enum Directions
    {
        UP,
        DOWN,
        LEFT,
        FRONT,
        RIGHT,
        BACK,
    }

    private static readonly Vector3[] DirectionsDir = new Vector3[]{
        Vector3.up,
        Vector3.down,
        Vector3.left,
        Vector3.forward,
        Vector3.right,
        Vector3.back,
    };

    /// <summary>
    /// Static, so it is shared by every instance; each non-miniature instance that finishes
    /// InitAllQuads overwrites it.
    /// </summary>
    private static GameObject m_cube;
    [SerializeField]
    private Rigidbody m_rigidbody;
    [SerializeField]
    private VS.Interaction.ToolBehaviour m_toolBehaviour;
    [SerializeField]
    private Camera m_cam;
    [SerializeField]
    private GameObject m_UHDVignettePrefab;

    private async void Start()
    {
        if (m_toolBehaviour.m_isMiniature)
        {
            m_cam.enabled = false;
            return;
        }
        await InitAllQuads();
    }

    /// <summary>
    /// Init all quads
    /// </summary>
    private async Task InitAllQuads()
    {
        float startTime = Time.realtimeSinceStartup;

        GameObject cube = new GameObject("UHDCube");

        // Quads are created face by face, then row by row, then column by column.
        for (int i = 0; i < DirectionsDir.Length; i++)
        {
            Directions d = (Directions)i;
            for (int j = 0; j < m_numVignettesOnASide; j++)
            {
                for (int k = 0; k < m_numVignettesOnASide; k++)
                {
                    int col = k;
                    int row = j;
                    var quad = CreateQuad(d, col, row, m_numVignettesOnASide);
                    quad.transform.SetParent(cube.transform);
                }
            }
        }

        float elapsed = Time.realtimeSinceStartup - startTime;
        UnityEngine.Debug.Log("copy textures : " + elapsed.ToString());

        m_cube = cube;
    }

    /// <summary>
    /// Load the vignette of the specified index.
    /// </summary>
    /// <param name="path">path of the vignette</param>
    public static async Task<Material> LoadVignetteMaterial(string path, CancellationToken stoppingToken)
    {
        // A null directory sets the flag to false and returns no material; Update then hides the
        // cube.
        m_zoomFolder = Script.General.Managers.GlobalManager.Instance.TourManager.GetCurrentStation().ProjectStation.ZoomDirectory;

        if (m_zoomFolder == null)
        {
            m_areThereZoomPathInProject = false;
            return null;
        }
        else
        {
            m_areThereZoomPathInProject = true;
        }

        // Dereferences the shared cube, so InitAllQuads must already have assigned it.
        m_cube.transform.rotation = Quaternion.Euler(0, 180, 0);
        string pathComplete = m_zoomFolder.FullName + "\\" + path;

        FileInfo jpg = new FileInfo(pathComplete + ExtensionUtil.JPG);
        FileInfo png = new FileInfo(pathComplete + ExtensionUtil.PNG);
        FileInfo myj = new FileInfo(pathComplete + ExtensionUtil.MYJ);
        FileInfo myg = new FileInfo(pathComplete + ExtensionUtil.MYG);

        // The priority is png, then jpg, then the two other extensions. If none exist, the
        // material is still created, with no texture.
        Texture2D tex = null;
        if (png.Exists)
        {
            tex = await VSImageReader.ReadImageToTexture2DAsync(png.FullName, m_vignetteSize, UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_SRGB, stoppingToken);
        }
        else if (jpg.Exists)
        {
            tex = await VSImageReader.ReadImageToTexture2DAsync(jpg.FullName, m_vignetteSize, UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_SRGB, stoppingToken);
        }
        else if (myj.Exists)
        {
            tex = await VSImageReader.ReadImageToTexture2DAsync(myj.FullName, m_vignetteSize, UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_SRGB, stoppingToken);
        }
        else if (myg.Exists)
        {
            tex = await VSImageReader.ReadImageToTexture2DAsync(myg.FullName, m_vignetteSize, UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_SRGB, stoppingToken);
        }

        return new Material(Shader.Find("Unlit/Texture")) { mainTexture = tex };
    }

    /// <summary>
    /// Create a quad with the correct direction
    /// </summary>
    private GameObject CreateQuad(Directions dir, int col, int row, int numOnSide)
    {
        // With 12 per side, half is 6 and offset is 5.5. Column 0, row 0 gives (-5.5, 5.5, 6) and
        // column 11, row 11 gives (5.5, -5.5, 6), so the centres lie one unit apart on the plane z
        // = 6.
        float half = numOnSide * 0.5f;
        float offset = half - 0.5f;

        Vector3 pos = new Vector3(col - offset, offset - row, half);

        var result = Instantiate(m_UHDVignettePrefab, pos, Quaternion.identity);

        // For example, the quad in row 0, column 11 of the top face is named UP_0_11.
        result.name = string.Format("{0}_{1}_{2}", dir.ToString(), row, col);
        result.layer = LayerMask.NameToLayer("UHDZoom");

        // Every quad starts on the front face. Rotating it about the origin moves it onto the
        // other faces; BACK, for example, turns z = 6 into z = -6.
        switch (dir)
        {
            case Directions.UP:
                result.transform.RotateAround(Vector3.zero, Vector3.right, -90);
                break;
            case Directions.DOWN:
                result.transform.RotateAround(Vector3.zero, Vector3.right, 90);
                break;
            case Directions.LEFT:
                result.transform.RotateAround(Vector3.zero, Vector3.up, 90);
                break;
            case Directions.FRONT:
                break;
            case Directions.RIGHT:
                result.transform.RotateAround(Vector3.zero, Vector3.up, -90);
                break;
            case Directions.BACK:
                result.transform.RotateAround(Vector3.zero, Vector3.up, 180);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(dir), dir, null);
        }

        return result;
    }

    /// <summary>
    /// Every frame, set the cube position to the camera position.
    /// </summary>
    private void Update()
    {
        if (m_toolBehaviour.m_isMiniature)
        {
            return;
        }

        if (!m_cube)
        {
            return;
        }

        if(!m_areThereZoomPathInProject)
        {
            m_cube.SetActive(false);
            return;
        }

        if (Script.General.AppState.GetApplicationMode() != Script.General.AppState.PossibleStates.PANORAMIC_VIEW_MODE)
        {
            m_cube.SetActive(false);
            return;
        }

        // A 15 degree view shows the cube and a 20 degree view hides it.
        if (m_cam.fieldOfView <= 16 && !m_cube.activeSelf)
        {
            m_cube.SetActive(true);
        }
        else if (m_cam.fieldOfView > 16 && m_cube.activeSelf)
        {
            m_cube.SetActive(false);
        }

        // While the body moves, the check above can reactivate the cube and this line hides it
        // again in the same frame. The cube stays hidden until the velocity is exactly zero.
        if(m_rigidbody.velocity != Vector3.zero && m_cube.activeSelf)
        {
            m_cube.SetActive(false);
        }

        // Only the position follows the camera; the rotation is set by the loader.
        m_cube.transform.position = m_cam.transform.position;
    }

    private void OnDestroy()
    {
        // Miniature instances never built the cube, so they leave the shared object alone.
        if (!m_toolBehaviour.m_isMiniature && m_cube)
        {
            Destroy(m_cube);
        }
    }
}
