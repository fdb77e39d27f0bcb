using System;
using System.Windows;
using System.Windows.Controls;

namespace ObneVik.View.Controls
{
    /// <summary>
    /// A panel of the advanced-settings container that is shown (expanded) or hidden; the actions added to
    /// AfterOnExpandedAction run once, when the change is done.
    /// </summary>
    public class SlidePanel : Grid
    {
        private bool _isExpanded = true;

        public Action AfterOnExpandedAction;

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                Action after = AfterOnExpandedAction;
                AfterOnExpandedAction = null;
                if (after != null)
                {
                    after();
                }
            }
        }
    }
}
