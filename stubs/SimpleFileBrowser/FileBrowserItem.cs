// Stand-in for SimpleFileBrowser.FileBrowserItem (the file browser asset is not here): one entry of
// the dialog's list; the dialog's list is not drawn here, so the pointer events do nothing.
using UnityEngine;
using UnityEngine.EventSystems;

namespace SimpleFileBrowser
{
    public class FileBrowserItem : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public virtual void OnPointerClick(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
    }
}
