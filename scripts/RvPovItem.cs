/// <summary>
/// Holds no data or behaviour; its constructor does nothing.
/// </summary>
public class RvPovItem
{
    public RvPovItem()
    {
    }
}
