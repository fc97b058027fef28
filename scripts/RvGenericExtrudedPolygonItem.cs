using Script._3DModelDisplay;

/// <summary>
/// Extruded polygon primitive of a survey model: its class id is known, but no reader for its data is shipped, so
/// reading it stops the import like the other primitives that are not implemented.
/// </summary>
public class RvGenericExtrudedPolygonItem : RvDENotImplementedItem
{
    public static readonly int classId = 3419;

    public RvGenericExtrudedPolygonItem()
    {
        m_isDisplayable = false;
    }

    public override string type()
    {
        return "GenericExtrudedPolygonItem";
    }
}
