using System.Windows;

namespace JalraLia.NET.Common.Utils.Clases
{
    /// <summary>
    /// A view and the model it shows. The view may be null when only the model is used.
    /// </summary>
    public class ViewModelPair<T>
    {
        public ViewModelPair(FrameworkElement view, T model)
        {
            View = view;
            Model = model;
        }

        public FrameworkElement View { get; private set; }

        public T Model { get; private set; }
    }
}
