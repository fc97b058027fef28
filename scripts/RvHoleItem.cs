using Script._3DModelDisplay;

/// <summary>
/// Hole element of a survey model: its class id is known, but no reader for its data is shipped, so
/// reading it stops the import like the other primitives that are not implemented.
/// </summary>
public class RvHoleItem : RvDENotImplementedItem
{
    public static readonly int classId = 3502;

    public RvHoleItem()
    {
        m_isDisplayable = false;
    }

    public override string type()
    {
        return "HoleItem";
    }
}
