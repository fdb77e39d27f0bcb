/*
 * Declares AddReplaceResult: replace or leave one item or all of them, plus None and NotDefined.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Media;
using System.Windows.Shell;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Windows.Media.Animation;
using ObneVik.View.SecondaryWindows;

namespace ObneVik.View.SecondaryWindows
{
    public enum AddReplaceResult
    {
        Replace, ReplaceAll, Leave, LeaveAll, None, NotDefined
    }
}
