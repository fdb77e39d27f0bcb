/*
 * Base for the models of the toast container windows: derived classes build the finish, preparing,
 * progress and task pages, and SetProperty raises change notices for their properties.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using JalraLia.NET.Common.Utils.Clases;

namespace ToastNotificationControl.ViewModels
{
    /// <summary>
    /// A toast container window's model: each flavour supplies the page for each step.
    /// </summary>
    public abstract class ContainerWindowBaseVM : NotifyPropertyChangedObject
    {
        protected string _deviceName;

        /// <summary>
        /// A value equal to the current one, by the type's default comparer, leaves the field as it
        /// is and raises no notice.
        /// </summary>
        protected void SetProperty<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(propertyName);
        }

        protected abstract UserControl CreateFinishPage(bool repeat);

        protected abstract UserControl CreatePrepearingPage();

        protected abstract UserControl CreateProgressPage();

        protected abstract UserControl CreateTaskView();
    }
}
