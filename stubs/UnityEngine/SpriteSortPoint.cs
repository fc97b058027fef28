// Stand-in for UnityEngine.SpriteSortPoint (the Unity engine is not here): where a sprite is sorted from.
namespace UnityEngine
{
    public enum SpriteSortPoint
    {
        Center,
        Pivot
    }
}
