/*
 * Keeps the editable list of folders the scan will search, plus the user's current selection in
 * it. The view hands its selection over through Select, DeleteItem removes those entries, and
 * AddItem or AddFolder append new ones. Every change to the list raises NextIsEnabled, because
 * Next needs at least one folder.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ObneVik.ViewModel.Wizards.Base;

namespace ObneVik.ViewModel.Wizards.Pages
{
    /// <summary>The scan page: the folders this PC is searched in for images (the fixed drives at first).</summary>
    internal class ScanThisPCVM : DTWizardPageBaseVM
    {
        public ScanThisPCVM(DTWizardBase wizard)
            : base(wizard)
        {
            ScanFoldersCollection = new ScanFolderList();
            ScanFoldersCollection.ResetToDefault();
            SelectedItems = new List<ScanFolder>();
            PageName.TranslationId = 9040;
        }

        public ScanFolderList ScanFoldersCollection { get; private set; }

        public IList<ScanFolder> SelectedItems { get; private set; }

        /// <summary>Asks for a folder and adds it unless it is listed already.</summary>
        public void AddItem()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    AddFolder(dialog.SelectedPath);
                }
            }
        }

        public void AddFolder(string path)
        {
            ScanFolder folder = new ScanFolder(path);
            // Adding only when the folder is absent keeps duplicates out of the list, so a
            // repeated path changes nothing and raises no notification.
            if (!ScanFoldersCollection.Contains(folder))
            {
                ScanFoldersCollection.Add(folder);
                OnPropertyChanged("NextIsEnabled");
            }
        }

        /// <summary>Removes the selected folders; false when none was selected.</summary>
        public bool DeleteItem()
        {
            // The copy keeps the removed folders after SelectedItems is cleared; with two folders
            // selected, both are removed and true is returned.
            List<ScanFolder> selected = SelectedItems.ToList();
            selected.ForEach(folder => ScanFoldersCollection.Remove(folder));
            SelectedItems.Clear();
            OnPropertyChanged("NextIsEnabled");
            return selected.Count > 0;
        }

        public void Select(IList items)
        {
            // Replaces the selection with a new list that holds only the ScanFolder entries of
            // items; items of any other type are dropped.
            SelectedItems = items.OfType<ScanFolder>().ToList();
        }

        public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
        {
            // An empty folder list blocks Next and skips the base check entirely.
            return ScanFoldersCollection.Count > 0 && base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
        }
    }
}
