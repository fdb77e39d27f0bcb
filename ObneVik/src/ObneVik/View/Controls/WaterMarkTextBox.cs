/*
 * Adds two dependency properties to a TextBox, the placeholder text and its brush. The static
 * constructor registers them and points the default style key at this type, so a style keyed by
 * this class, not TextBox's, supplies the look that uses them.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace ObneVik.View.Controls
{
	//===============================================================
	/// <summary>
	/// Extended TextBox class with watermark text.
	/// </summary>
	//===============================================================
	public class WaterMarkTextBox : TextBox
	{
		static WaterMarkTextBox()
		{
			// Default null means no placeholder text until one is set.
			WaterMarkTextProperty = DependencyProperty.Register("WaterMarkText", typeof(string), typeof(WaterMarkTextBox), new UIPropertyMetadata(null));
			// Placeholder brush is gray unless a binding or style sets another.
			WaterMarkForegroundProperty = DependencyProperty.Register("WaterMarkForeground", typeof(Brush), typeof(WaterMarkTextBox), new UIPropertyMetadata(Brushes.Gray));
			DefaultStyleKeyProperty.OverrideMetadata(typeof(WaterMarkTextBox), new FrameworkPropertyMetadata(typeof(WaterMarkTextBox)));
		}

		public static readonly DependencyProperty WaterMarkTextProperty;

		public static readonly DependencyProperty WaterMarkForegroundProperty;

		public string WaterMarkText
		{
			get { return (string)this.GetValue(WaterMarkTextProperty); }
			set { this.SetValue(WaterMarkTextProperty, value); }
		}

		public Brush WaterMarkForeground
		{
			get { return (Brush)this.GetValue(WaterMarkForegroundProperty); }
			set { this.SetValue(WaterMarkForegroundProperty, value); }
		}
	}
}
