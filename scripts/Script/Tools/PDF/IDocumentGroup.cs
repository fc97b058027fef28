/*
 * Contract for a document group that has a name and a path, is linked to an import menu, and can
 * be shown on the desktop or deleted.
 */
using Script.Tools.Import;

namespace Script.Tools.PDF
{
    public interface IDocumentGroup
    {
        void SetName(string vName);
        void SetPath(string path);
        string GetPath();
        string GetName();
        void SetMenu(ImportMenuBehaviour newMenu);
        void DisplayOnDesktop();
        void DeleteItem();
    }
}
