/*
 * Contract for objects that return their information as one string.
 */
namespace VS.Interaction.SelectionSystem
{
    public interface IInfoable
    {
        string DisplayInfo();
    }
}
