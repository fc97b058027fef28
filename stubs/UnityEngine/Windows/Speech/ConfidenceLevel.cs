// Stand-in for UnityEngine.Windows.Speech.ConfidenceLevel (the Unity engine is not here): how sure a recognition is.
namespace UnityEngine.Windows.Speech
{
    public enum ConfidenceLevel
    {
        High,
        Medium,
        Low,
        Rejected
    }
}
