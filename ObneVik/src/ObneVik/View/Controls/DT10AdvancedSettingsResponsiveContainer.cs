/*
 * Hosts a wizard's basic and advanced settings side by side, and switches to showing one at a time
 * when it is narrow. Width changes set IsMaximized; below 660 the template's two buttons slide one
 * panel over the other. transitionInProgress blocks further clicks until both panel animations
 * finish. The first switch to advanced on an instance sends one analytics event labelled with the
 * wizard type.
 */
using System.Windows;
using System.Windows.Controls;
using ObneVik.Analytics;
using ObneVik.ViewModel.Wizards.Base;
using DotNetCommon.Utils;

namespace ObneVik.View.Controls
{
	//===============================================================
	/// <summary>
	/// Container for displaying wizard advanced settings tabs
	/// Supports responsive layout when size changes
	/// </summary>
	//===============================================================
	public class DT10AdvancedSettingsResponsiveContainer : Control
	{
		
		public static readonly DependencyProperty BasicContentProperty =
			DependencyProperty.Register("BasicContent", typeof (UIElement), typeof (DT10AdvancedSettingsResponsiveContainer),
				new PropertyMetadata(null));

		/// <summary>
		/// The callback keeps IsAdvancedContentSet equal to whether AdvancedContent is non-null, so
		/// the template can react when it is missing.
		/// </summary>
		public static readonly DependencyProperty AdvancedContentProperty =
			DependencyProperty.Register("AdvancedContent", typeof (UIElement), typeof (DT10AdvancedSettingsResponsiveContainer),
				new PropertyMetadata(null, (dependencyObject, args) =>
					{
						var dt10AdvancedSettingsResponsiveContainer = dependencyObject as DT10AdvancedSettingsResponsiveContainer;
						if (dt10AdvancedSettingsResponsiveContainer == null)
							return;
						dt10AdvancedSettingsResponsiveContainer.IsAdvancedContentSet =
							dt10AdvancedSettingsResponsiveContainer.AdvancedContent != null;
					}));

		public static readonly DependencyProperty IsContentEnabledProperty =
			DependencyProperty.Register("IsContentEnabled", typeof (bool), typeof (DT10AdvancedSettingsResponsiveContainer),
				new PropertyMetadata(false));

		/// <summary>
		/// Defines if responsive behavour is needed
		/// </summary>
		public static readonly DependencyProperty IsMaximizedProperty =
			DependencyProperty.Register("IsMaximized", typeof (bool), typeof (DT10AdvancedSettingsResponsiveContainer),
				new PropertyMetadata(true));

		public static readonly DependencyProperty IsOnlyAdvancedShownProperty =
			DependencyProperty.Register("IsOnlyAdvancedShown", typeof (bool), typeof (DT10AdvancedSettingsResponsiveContainer),
				new PropertyMetadata(false));

		public static readonly DependencyProperty IsAdvancedContentSetProperty =
			DependencyProperty.Register("IsAdvancedContentSet", typeof (bool), typeof (DT10AdvancedSettingsResponsiveContainer),
				new PropertyMetadata(false));

		/// <summary>
		/// Its name is sent as the analytics action on the first advanced switch; BurnImage is used
		/// when not set.
		/// </summary>
		public static readonly DependencyProperty WizardTypeOwnerProperty =
			DependencyProperty.Register("WizardTypeOwner", typeof (ProjectType), typeof (DT10AdvancedSettingsResponsiveContainer),
				new PropertyMetadata(ProjectType.BurnImage));


		static DT10AdvancedSettingsResponsiveContainer()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof (DT10AdvancedSettingsResponsiveContainer),
				new FrameworkPropertyMetadata(typeof (DT10AdvancedSettingsResponsiveContainer)));
		}

		public UIElement BasicContent
		{
			get { return (UIElement) GetValue(BasicContentProperty); }
			set { SetValue(BasicContentProperty, value); }
		}

		public UIElement AdvancedContent
		{
			get { return (UIElement) GetValue(AdvancedContentProperty); }
			set { SetValue(AdvancedContentProperty, value); }
		}

		public bool IsContentEnabled
		{
			get { return (bool) GetValue(IsContentEnabledProperty); }
			set { SetValue(IsContentEnabledProperty, value); }
		}

		public bool IsMaximized
		{
			get { return (bool) GetValue(IsMaximizedProperty); }
			set { SetValue(IsMaximizedProperty, value); }
		}

		public bool IsOnlyAdvancedShown
		{
			get { return (bool) GetValue(IsOnlyAdvancedShownProperty); }
			set { SetValue(IsOnlyAdvancedShownProperty, value); }
		}

		public bool IsAdvancedContentSet
		{
			get { return (bool) GetValue(IsAdvancedContentSetProperty); }
			set { SetValue(IsAdvancedContentSetProperty, value); }
		}

		public ProjectType WizardTypeOwner
		{
			get { return (ProjectType) GetValue(WizardTypeOwnerProperty); }
			set { SetValue(WizardTypeOwnerProperty, value); }
		}

		/// <summary>
		/// Half of the 660 threshold, so the narrow layout always has at least 330 to work with.
		/// </summary>
		private const int _minWidth = 330;
		/// <summary>
		/// Per instance, so the event goes out at most once for each container.
		/// </summary>
		private bool isStatSent;
		/// <summary>
		/// Set when a slide starts and cleared only after the second panel's animation ends.
		/// </summary>
		private bool transitionInProgress;

		public DT10AdvancedSettingsResponsiveContainer()
		{
			MinWidth = _minWidth;
			isStatSent = false;
			SizeChanged += OnSizeChanged;
		}

		/// <summary>
		/// Height-only changes are ignored. Example: width 700 gives IsMaximized true and clears
		/// IsOnlyAdvancedShown, while 500 gives false and leaves the flag as it was.
		/// </summary>
		private void OnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
		{
			if (!sizeChangedEventArgs.WidthChanged)
				return;

			IsMaximized = sizeChangedEventArgs.NewSize.Width >= 660;
			if (IsMaximized)
				IsOnlyAdvancedShown = false;
		}

		/// <summary>
		/// Get access to parts of the control and subscribe to events
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Both buttons are template parts; if either is missing no handler is hooked, the
			// advanced-visibility listener included.
			var btnShowAdvanced = Template.FindName("btnShowAdvanced", this) as Button;
			var btnShowBasic = Template.FindName("btnShowBasic", this) as Button;

			if (btnShowAdvanced == null || btnShowBasic == null)
				return;

			btnShowAdvanced.Click += btnShowAdvanced_OnClick;
			btnShowBasic.Click += btnShowBasic_OnClick;

			// Subscribes only if AdvancedContent is already set when the template is applied;
			// content assigned later is not watched.
			if (AdvancedContent != null)
				AdvancedContent.IsVisibleChanged += AdvancedContentOnIsVisibleChanged;
		}

		private void AdvancedContentOnIsVisibleChanged(object s, DependencyPropertyChangedEventArgs e)
		{
			// Hidden, not Collapsed, so the button keeps its layout space while the advanced
			// content is not visible.
			var btnShowAdvanced = Template.FindName("btnShowAdvanced", this) as Button;

			if (btnShowAdvanced != null)
			{
				if (AdvancedContent.Visibility == Visibility.Visible)
				{
					btnShowAdvanced.Visibility = Visibility.Visible;
				}
				else
				{
					btnShowAdvanced.Visibility = Visibility.Hidden;
				}
			}
		}

		/// <summary>
		/// Expands the basic panel on top first; once that animation ends it collapses the advanced
		/// panel, and only when that ends does the guard clear.
		/// </summary>
		private void btnShowBasic_OnClick(object sender, RoutedEventArgs e)
		{
			if (transitionInProgress)
				return;

			IsOnlyAdvancedShown = false;

			var advancedSlidePanel = Template.FindName("AdvancedContentGrid", this) as SlidePanel;
			var basicSlidePanel = Template.FindName("BasicContentGrid", this) as SlidePanel;

			basicSlidePanel.AfterOnExpandedAction += () =>
				{
					advancedSlidePanel.AfterOnExpandedAction += () => transitionInProgress = false;
					advancedSlidePanel.IsExpanded = false;
				};

			// Basic goes above advanced so it slides in over the panel it replaces.
			Panel.SetZIndex(basicSlidePanel, 2);
			Panel.SetZIndex(advancedSlidePanel, 1);

			transitionInProgress = true;
			basicSlidePanel.IsExpanded = true;
		}

		/// <summary>
		/// Mirrors the basic switch with the roles swapped, then sends the one-time analytics
		/// event.
		/// </summary>
		private void btnShowAdvanced_OnClick(object sender, RoutedEventArgs e)
		{
			if (transitionInProgress)
				return;
			
			IsOnlyAdvancedShown = true;

			var basicSlidePanel = Template.FindName("BasicContentGrid", this) as SlidePanel;
			var advancedSlidePanel = Template.FindName("AdvancedContentGrid", this) as SlidePanel;

			advancedSlidePanel.AfterOnExpandedAction += () =>
				{
					basicSlidePanel.AfterOnExpandedAction += () => transitionInProgress = false;
					basicSlidePanel.IsExpanded = false;
				};

			Panel.SetZIndex(basicSlidePanel, 1);
			Panel.SetZIndex(advancedSlidePanel, 2);

			transitionInProgress = true;
			advancedSlidePanel.IsExpanded = true;

			// Category "Wizards", the wizard type name, label "Advanced" and value 0 are sent only
			// on the first advanced switch.
			if (!isStatSent)
			{
				isStatSent = true;
				var analyticsSender = new SenderGoogleAnalytics();
				analyticsSender.SendMessageEvent("Wizards", WizardTypeOwner.ToString(), "Advanced", 0, false);
			}
		}
	}
}
