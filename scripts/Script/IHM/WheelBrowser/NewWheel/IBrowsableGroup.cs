/*
 * A browsable item that can also create and return its child items.
 */
using System.Collections.Generic;

namespace Script.IHM.WheelBrowser.NewWheel
{
    public interface IBrowsableGroup : IBrowsableItem
    {
        List<IBrowsableItem> TryToCreateChildrenAndGet();
    }
}
