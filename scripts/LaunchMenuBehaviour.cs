/*
 * Holds the launcher-menu text fields that LicenseLauncher fills with license validity, expiration
 * and trial status.
 */
using TMPro;

public class LaunchMenuBehaviour : UnityEngine.MonoBehaviour
{
    public TextMeshProUGUI licenseValidity;
    public TextMeshProUGUI expirationDate;
    public TextMeshProUGUI trialDaysRemaining;
}
