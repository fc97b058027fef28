// Stand-in for ExitGames.Client.Photon.StructWrapping.StructWrapperUtility (the Photon client library is
// not here): type tests on values that may be wrapped.
namespace ExitGames.Client.Photon.StructWrapping
{
    public static class StructWrapperUtility
    {
        /// <summary>True when the value is of type T.</summary>
        public static bool IsType<T>(this object obj) => obj is T;
    }
}
