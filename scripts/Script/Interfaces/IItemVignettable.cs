namespace Script.Interfaces
{
    /// <summary>
    /// Marks an item that can be shown as a vignette (a thumbnail entry of a menu); the vignette
    /// managers take any such item and read what they show from its concrete type.
    /// </summary>
    public interface IItemVignettable
    {
    }
}
