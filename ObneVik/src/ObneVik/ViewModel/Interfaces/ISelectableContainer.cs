/*
 * Contract for containers tracking ISelectable items: they expose the current selection and let
 * callers add one item or remove one or all.
 */
using System.Collections.Generic;

namespace ObneVik.ViewModel.Interfaces {
    public interface ISelectableContainer {
        IEnumerable<ISelectable> ISelectedItems { get; }
        void SelectItem(ISelectable item, bool isSingleSelection = false);
        void DeSelectItem(ISelectable item);
        void DeSelectAll();
    }
}
