// Stand-in for FlexibleColorPicker (colour picker asset, not here): a picker keeping the picked color.
using UnityEngine;

public class FlexibleColorPicker : MonoBehaviour
{
    public Color color = Color.white;
}
