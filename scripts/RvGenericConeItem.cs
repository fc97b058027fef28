using Script._3DModelDisplay;

/// <summary>
/// Cone primitive of a survey model: its class id is known, but no reader for its data is shipped, so
/// reading it stops the import like the other primitives that are not implemented.
/// </summary>
public class RvGenericConeItem : RvDENotImplementedItem
{
    public static readonly int classId = 3413;

    public RvGenericConeItem()
    {
        m_isDisplayable = false;
    }

    public override string type()
    {
        return "GenericConeItem";
    }
}
