using System.Windows.Controls;

namespace JalraLia.NET.Common.View.Controls.Buttons
{
    /// <summary>The library's accent button; its colours come from the theme's button style, so it is a plain button here.</summary>
    public class ColoredButton : Button
    {
    }
}
