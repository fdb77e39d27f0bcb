/*
 * An empty subclass of NotifyPropertyChangedObject that adds no members.
 */
using JalraLia.NET.Common.Utils.Clases;

namespace JalraLia.NET.Common.ViewModel.BindableBase
{
    public class ZBindableBase : NotifyPropertyChangedObject
    {
    }
}
