using EngineLib;

namespace ObneVik.View.SecondaryWindows
{
    public enum RetrySkipResult { Retry, IgnoreAll, None, NotDefined }
    public enum RemoveResult { LeaveOnDisc, RemoveFromPC, None, Remove, DeleteFromPCAndRemove }
    //keep name and tree item for IC folder
    public struct ICFolderItem
    {
        public string Name;
        public ITreeItem treeItem;
    }
}
