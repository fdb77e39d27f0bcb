/*
 * Concrete WPF application: Init loads the XAML-defined components, a LiteETWTracerWrapper serves
 * as the tracer, and startup applies the current theme before the base startup runs.
 */
using System.CodeDom.Compiler;
using System.Security;
using System.Windows;
using System.Windows.Controls.Primitives;
using DotNetCommon;
using ObneVik.ViewModel;
using EngineLib;
using JalraLia.NET.Common.Utils.Tracing.LogmanTracing;

namespace ObneVik
{
	public partial class App : DTLiteUltraBaseApp
	{
		public override void Init()
		{
			InitializeComponent();
		}

		public override ILogmanTracer GetETWTracerForCurrentApplication()
		{
			return new LiteETWTracerWrapper();
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			ThemeManager.Instance.SetCurrentTheme();
			base.OnStartup(e);
		}
	}
}
