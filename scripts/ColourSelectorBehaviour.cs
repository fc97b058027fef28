using Script.IHM.IHMAvatars;
using static Script.Interaction.SelectionSystem.Raycast.HandRaycastForUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using ValveHand = Valve.VR.InteractionSystem.Hand;
public class ColourSelectorBehaviour : MonoBehaviour
{
    [SerializeField] private UnityEvent<Color> OnColorChanged; // Evennement called whenever a color is selected.

    [SerializeField] private RawImage m_innerCircleImage; // Référence à l'image de la partie intérieur du sélectionneur avec les niveaux de luminosité possibles
    [SerializeField] private Texture2D m_outerTexture, m_innerTexture; // Texutres contenant les couleurs
    [SerializeField] private RawImage m_outerCircleImage; // Référence à l'image de la partie extérieur du sélectionneur, contient l'image avec des couleurs continues
    [SerializeField] private Image m_targetPreviewColor; // L'image de prévisualisation de l'image
    [SerializeField] private MovableMagnetRestraintToPlaneBehaviour m_outerMovablePart; // Référence à la partie déplacement pour le cercle extérieur
    [SerializeField] private MovableMagnetRestraintToPlaneBehaviour m_innerMovablePart; // Référence à la partie déplacement pour le cercle intérieur
    private RectTransform m_outerImageRectTr; // La référence à la partie cercle extérieur
    private RectTransform m_innerImageRectTr; // La référence à la partie cercle intérieur
    [FormerlySerializedAs("OuterColor")]
    [SerializeField] private Color m_outerColor; // Couleur choisie
    [SerializeField] private Image m_DebugTargetImage; // La couleur choisi est appliquée à cet image pour vérifier la valeur à jouer.

    /// <summary>
    /// Negative infinity makes the first outer move always pass the distance check.
    /// </summary>
    private Vector3 m_previousOuterPosition = Vector3.negativeInfinity;

    private Color[] m_colorsForInnerSquare;

    /// <summary>
    /// Must be set by LimitToOnlyOneTint before Start runs to take effect.
    /// </summary>
    private bool m_isLimitedToOneTint = false;
    private Color m_tint;

    [SerializeField] private UnityEvent<Color> OnColorSelected; //Event de sélection d'une couleur, disctinction entre le hover (OnColorChanged) et la sélection



    private void Start()
    {

        // Texture sizes: ring from radius 80 to 120, texture 241 × 241 pixels.
        int radiusInWidth = 40;
        int diameterOfOuterCircle = 80;
        int radiusOfWholeTexture = diameterOfOuterCircle + radiusInWidth;
        int textureWidthHeight = radiusOfWholeTexture * 2 + 1;
        int square = textureWidthHeight;
        m_outerTexture = new Texture2D(textureWidthHeight, square);
        m_innerTexture = new Texture2D(textureWidthHeight, square);
        m_outerTexture.wrapMode = TextureWrapMode.Clamp;
        m_innerTexture.wrapMode = TextureWrapMode.Clamp;
        // This same array becomes the inner square buffer, so the inner texture starts from the
        // ring pixels until a tint is applied.
        Color[] pixels = new Color[textureWidthHeight * square];
        Color CustomTransparentWhiteColor = new Color(1, 1, 1, 0);

        // Default color pixels for our texture image with all pixels white and alpha of 0
        for (int i=0;i<pixels.Length;++i)
        {
            pixels[i] = CustomTransparentWhiteColor;
        }

        m_colorsForInnerSquare = pixels;






        if (!m_isLimitedToOneTint)
        {


            // https://stackoverflow.com/questions/1083175/how-do-cone-shaped-2d-graphics-work-in-processing


            Vector2 textureCenter = new Vector2(textureWidthHeight / 2 + 1, square / 2 + 1);
            // The reference direction points from the centre towards the top-left area; hue angles
            // are measured from it.
            Vector2 upTarget = new Vector2(radiusOfWholeTexture + 1, 0) - textureCenter;
            Vector2 distanceToTexture = Vector2.zero;
            for (int x = 0; x < textureWidthHeight; x++)
            {
                for (int y = 0; y < square; y++)
                {
                    float distSq = Mathf.Pow(textureCenter.x - x, 2) + Mathf.Pow(textureCenter.y - y, 2);
                    // Only pixels in the ring between radius 80 and 120 get a hue; others stay
                    // transparent white.
                    if (distSq <= radiusOfWholeTexture * radiusOfWholeTexture && distSq >= diameterOfOuterCircle * diameterOfOuterCircle)
                    {
                        // Use the distance squared
                        distanceToTexture.x = x - textureCenter.x;
                        distanceToTexture.y = y - textureCenter.y;
                        // SignedAngle gives -180 to 180, split into six 60-degree hue sectors.
                        float angle = Vector2.SignedAngle(distanceToTexture, upTarget);
                        Color HSVaColor;
                        HSVaColor = new Color(0, 0, 0, 1);
                        // Each channel ramps linearly across 60 degrees, e.g. angle 30 gives green
                        // 0.5.
                        float ratioColor = 1f / 60f;
                        bool foundAColor = false;

                        if (angle >= 0f && angle < 120f)
                        {
                            if (angle < 60f)
                            {
                                //Color starts at RED
                                HSVaColor.r = 1f;
                                HSVaColor.b = 0f;
                                HSVaColor.g = (float)angle * ratioColor;
                                foundAColor = true;
                            }
                            else
                            {
                                //GREEN with decreasing RED
                                HSVaColor.r = (float)(120 - angle) * ratioColor;
                                HSVaColor.g = 1f;
                                HSVaColor.b = 0f;
                                foundAColor = true;
                            }
                        }
                        else if (angle > 0f && angle >= 120f && angle <= 180f)
                        {
                            //GREEN with increasing BLUE
                            HSVaColor.g = 1f;
                            HSVaColor.r = 0f;
                            HSVaColor.b = (float)(angle - 120) * ratioColor;
                            foundAColor = true;
                        }
                        else if (angle < 0f && angle <= -120f)
                        {
                            //BLUE with GREEN
                            HSVaColor.r = 0f;
                            HSVaColor.b = 1f;
                            HSVaColor.g = (float)(-angle - 120) * ratioColor;
                            foundAColor = true;
                        }
                        else if (angle < 0f && angle > -120f)
                        {
                            if (angle > -60f)
                            {
                                //RED with increasing BLUE
                                HSVaColor.g = 0f;
                                HSVaColor.r = 1f;
                                HSVaColor.b = (float)-angle * ratioColor;
                                foundAColor = true;
                            }
                            else
                            {
                                //BLUE with RED
                                HSVaColor.g = 0f;
                                HSVaColor.r = (float)(120 + angle) * ratioColor;
                                HSVaColor.b = 1f;
                                foundAColor = true;
                            }
                        }

                        if (!foundAColor)
                        {
                            Debug.Log("[DEBUG COLOR] Not found at x = " + x + " and y = " + y);
                        }

                        // The index is x * height + y, column-major, while SetPixels reads
                        // row-major, so the stored image is transposed; this is consistent with
                        // what GetPixel reads back.
                        pixels[(x * square) + y] = HSVaColor;
                    }
                }
            }

            m_outerTexture.SetPixels(pixels);
            m_outerTexture.Apply();
            // Set our texture
            m_outerCircleImage.texture = m_outerTexture;
            m_outerImageRectTr = m_outerCircleImage.GetComponent<RectTransform>();
            float halfWith = m_outerImageRectTr.sizeDelta.x * 0.5f;
            // Maps the inner ring radius 80 from texture pixels to UI units: 80 × halfWidth / 120.
            float innerRadius = diameterOfOuterCircle * halfWith / radiusOfWholeTexture;
            float innerR = halfWith;
            float margin = (innerR - innerRadius) / 2;
            float centerOffset = margin * 0.1f;
            // The handle is kept inside the ring with a margin, widened by 10% of the margin on
            // each side.
            m_outerMovablePart.SetCircular(innerRadius: innerRadius + margin - centerOffset, outerRadius: innerR - margin + centerOffset);
            m_outerMovablePart.WhileHolding.AddListener(UpdateInnerImage);
        }

        m_innerCircleImage.texture = m_innerTexture;
        // The inner image reference is set even with one tint, as clicks on it still need it.
        m_innerImageRectTr = m_innerCircleImage.GetComponent<RectTransform>(); ;
        m_innerMovablePart.WhileHolding.AddListener(UpdateColorPicked);

        m_outerMovablePart.OnRelease.AddListener(BroadCastPickedColor);
        m_innerMovablePart.OnRelease.AddListener(BroadCastPickedColor);

        // Assign tinting colors if possible
        if (m_isLimitedToOneTint)
        {
            m_outerCircleImage.gameObject.SetActive(false);
            m_outerMovablePart.gameObject.SetActive(false);
            // With one tint, the outer ring is hidden and the inner square is built from the
            // stored tint.
            SetInnerSquareAccordingToTint(m_tint);
        }
    }

    public void OnRaycastClick(RaycastableColorCircle sender, RaycastStruct rayStr)
    {
        PickColorOnClick(sender, rayStr.e.hitPoint);
    }

    public void SetMovablePartPosition(RaycastableColorCircle sender, ValveHand hand)
    {
        PickColorOnClick(sender, hand.transform.position);
    }

    public void PickColorOnClick(RaycastableColorCircle sender, Vector3 hitPoint)
    {
        // assign corresponding objects
        RectTransform rectTm = null;
        MovableMagnetRestraintToPlaneBehaviour movablePart = null;
        System.Action<Vector3> methodToExecute = null;

        AssignCorrectMovablePart(sender, out rectTm, out movablePart, out methodToExecute);

        // A sender that matches neither circle is ignored.
        if (rectTm == null)
            return;


        // local pos
        Vector3 localPos = rectTm.InverseTransformPoint(hitPoint);
        localPos.z = 0;

        // set movable part to this position
        movablePart.transform.localPosition = localPos;
        // The position is first set unclamped, then restricted to the circle; localPos is updated
        // by ref for the colour lookup.
        movablePart.SetTransformPosRestrictedToCircle(ref localPos, null);

        // do what the corresponding movable part would do
        methodToExecute(localPos);

        // broadcast the picked color
        BroadCastPickedColor();
    }

    private void AssignCorrectMovablePart(RaycastableColorCircle sender, 
        out RectTransform rectTransform, 
        out MovableMagnetRestraintToPlaneBehaviour movablePart, 
        out System.Action<Vector3> methodToExecute)
    {
        rectTransform = null;
        movablePart = null;
        methodToExecute = null;

        if (m_innerImageRectTr != null && sender.gameObject == m_innerImageRectTr.gameObject)
        {
            rectTransform = m_innerImageRectTr;
            movablePart = m_innerMovablePart;
            methodToExecute = (Vector3 localPosition) => { UpdateColorPicked(localPosition); };
            return;
        }

        if (m_outerImageRectTr != null && sender.gameObject == m_outerImageRectTr.gameObject)
        {
            rectTransform = m_outerImageRectTr;
            movablePart = m_outerMovablePart;
            methodToExecute = (Vector3 localPosition) => { UpdateInnerImage(localPosition); };
            return;
        }
    }

    /// <summary>
    /// Enlève la possibilité de changer de teinte (cercle extérieur grisé inactif), ne peut pas exister de couleurs plus vives que cette couleur donnée
    /// </summary>
    /// <param name="targetColor">Teinte du cercle intérieur à assigner. Doit être pure</param>
    public void LimitToOnlyOneTint(Color targetColor)
    {
        m_tint = targetColor;
        m_isLimitedToOneTint = true;
    }

    /// <summary>
    /// Skips recomputation when the handle moved less than 0.01 since the last update.
    /// </summary>
    public void UpdateInnerImage(Vector3 localPos)
    {
        if ((localPos - m_previousOuterPosition).magnitude < .01f)
            return;

        //Updating the inner circle for light
        Vector2 imageSize = m_outerImageRectTr.sizeDelta;

        // Maps a local position centred on the image to texture pixels, e.g. x 0 on width 100
        // gives 120.5 on a 241 texture.
        Vector2 imagePosition = new Vector2((localPos.x + imageSize.x * .5f) * m_outerTexture.width / imageSize.x,
            (localPos.y + imageSize.y * .5f) * m_outerTexture.height / imageSize.y);

        m_tint = m_outerTexture.GetPixel(Mathf.RoundToInt(imagePosition.x), Mathf.RoundToInt(imagePosition.y));

        SetInnerSquareAccordingToTint(m_tint);

        m_previousOuterPosition = localPos;
        //picked color
        m_DebugTargetImage.color = m_tint;

        // EvenementColorChange
        m_outerColor = m_tint;

        OnColorChanged?.Invoke(m_outerColor);
    }

    /// <summary>
    /// Top row: gradient from tint (left) to white (right). Rows below darken it toward black at
    /// the bottom, alpha forced to 1.
    /// </summary>
    private void SetInnerSquareAccordingToTint(Color tint)
    {
        int W = m_innerTexture.width;
        int H = m_innerTexture.height;
        Color[] arrayWHiteBlackBrush = new Color[W];
        Color ajoutDeBlanc = new Color(1f, 1f, 1f, 1f);
        //////  Updating the inner square to generate a new color according to light
        for (float y = H - 1; y < H; ++y) //We only want the first line to modify
        {
            for (float x = 0; x < W; ++x)
            {
                // W - 1 makes the last column fully white; a width of 1 would divide by zero.
                float gradient = (1f * x) / (W - 1);
                ajoutDeBlanc.r = tint.r + gradient * (1 - tint.r);
                ajoutDeBlanc.g = tint.g + gradient * (1 - tint.g);
                ajoutDeBlanc.b = tint.b + gradient * (1 - tint.b);
                m_colorsForInnerSquare[((int)y * W) + (int)x] = ajoutDeBlanc;
                arrayWHiteBlackBrush[(int)x] = ajoutDeBlanc; //We need to save our new white color because we'll have to add some black in the rest of the texture


            }
        }


        //  Converting the rest of the square (from the 1st below) and apply the method
        for (int y = 0; y < H - 1; y++)
        {
            for (int x = 0; x < W; x++)
            {
                int index = (y * W + x);
                // Row 0 is black, row H - 2 is near full brightness.
                m_colorsForInnerSquare[index] = (1f * y) / (H - 1) * arrayWHiteBlackBrush[x];
                m_colorsForInnerSquare[index].a = 1f;
            }
        }
        //Applying all the pixels to the texture
        m_innerTexture.SetPixels(m_colorsForInnerSquare);
        m_innerTexture.Apply();
    }

    public void UpdateColorPicked(Vector3 localPos)
    {
        //////  Update the little circle and the color picked

        Vector2 imageSize = m_innerImageRectTr.sizeDelta;

        Vector2 imagePosition = new Vector2((localPos.x + imageSize.x * .5f) * m_innerTexture.width / imageSize.x,
            (localPos.y + imageSize.y * .5f) * m_innerTexture.height / imageSize.y);

        // Picks the colour under the handle, using the same mapping as the outer image.
        Color colorPicked = m_innerTexture.GetPixel(Mathf.RoundToInt(imagePosition.x), Mathf.RoundToInt(imagePosition.y));
        m_outerColor = colorPicked;


        // OPTIONAL: Set debug obj color
        m_DebugTargetImage.color = colorPicked;

        // EvenementColorChange
        OnColorChanged?.Invoke(m_outerColor);
    }


    /// <summary>
    /// Fired on release or click, separate from OnColorChanged that fires while dragging.
    /// </summary>
    public void BroadCastPickedColor()
    {
        OnColorSelected?.Invoke(m_outerColor);
    }


}
