/*
 * Holds the license-menu text field where LicenseLauncher shows the product-key status string.
 */
using TMPro;

public class LicenseMenuBehaviour : UnityEngine.MonoBehaviour
{
    public TextMeshProUGUI productKeyInMemory;
}
