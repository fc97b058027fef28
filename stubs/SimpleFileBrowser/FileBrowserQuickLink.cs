// Stand-in for SimpleFileBrowser.FileBrowserQuickLink (the file browser asset is not here): a
// shortcut to a folder in the dialog's side bar; it behaves like an item of the list.
namespace SimpleFileBrowser
{
    public class FileBrowserQuickLink : FileBrowserItem { }
}
