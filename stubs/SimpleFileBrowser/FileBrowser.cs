// Stand-in for SimpleFileBrowser.FileBrowser (the file browser asset is not here): the dialog that
// picks files or folders. Showing a dialog keeps the request (mode, filters, callbacks) open until
// it is answered; no window is drawn, so the program's own success or cancel handlers run when a
// caller answers it.
using System.Collections.Generic;
using UnityEngine;

namespace SimpleFileBrowser
{
    public class FileBrowser : MonoBehaviour
    {
        public enum PickMode { Files = 0, Folders = 1, FilesAndFolders = 2 }

        public delegate void OnSuccess(string[] paths);
        public delegate void OnCancel();

        public class Filter
        {
            public readonly string name;
            public readonly HashSet<string> extensions;

            public Filter(string name, params string[] extensions)
            {
                this.name = name;
                this.extensions = new HashSet<string>(extensions);
            }
        }

        private static OnSuccess s_onSuccess;
        private static OnCancel s_onCancel;
        private static readonly List<Filter> s_filters = new List<Filter>();

        public static bool IsOpen { get; private set; }
        public static IReadOnlyList<Filter> Filters => s_filters;

        private float m_doubleClickTime = 0.5f;
        public void SetDoubleClickTime(float time) => m_doubleClickTime = time;

        public static bool SetFilters(bool showAllFilesFilter, params Filter[] filters)
        {
            s_filters.Clear();
            if (showAllFilesFilter) s_filters.Add(new Filter("All Files (.*)"));
            s_filters.AddRange(filters);
            return true;
        }

        public static bool SetFilters(bool showAllFilesFilter, params string[] filters) => SetFilters(showAllFilesFilter, new Filter("", filters));

        /// <summary>False when a dialog is already open, as only one can be.</summary>
        public static bool ShowLoadDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode = PickMode.Files,
            bool allowMultiSelection = false, string initialPath = null, string initialFilename = null,
            string title = "Load", string loadButtonText = "Select")
        {
            if (IsOpen) return false;
            s_onSuccess = onSuccess;
            s_onCancel = onCancel;
            IsOpen = true;
            return true;
        }

        /// <summary>Answers the open dialog with the chosen paths, or cancels it when they are null.</summary>
        public static void Answer(string[] paths)
        {
            if (!IsOpen) return;
            IsOpen = false;
            if (paths != null) s_onSuccess?.Invoke(paths);
            else s_onCancel?.Invoke();
        }
    }
}
