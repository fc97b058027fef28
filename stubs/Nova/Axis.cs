// Stand-in for Nova.Axis (the Nova UI framework is not here): a local axis, or none.
namespace Nova
{
    public enum Axis
    {
        None = -1,
        X = 0,
        Y = 1,
        Z = 2
    }
}
