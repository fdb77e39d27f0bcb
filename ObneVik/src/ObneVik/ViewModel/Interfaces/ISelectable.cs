namespace ObneVik.ViewModel.Interfaces {
    /// <summary>An item a rubber-band selection can mark (ISelectableContainer holds them).</summary>
    public interface ISelectable {
    }
}
