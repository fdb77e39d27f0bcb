using System;
using System.IO;
using DotNetCommon;
using DotNetCommon.Utils;
using EngineLib;
using EngineStandIn;
using JalraLia.NET.Common.Utils;
using Xunit;

namespace ObneVik.Tests
{
	/// <summary>
	/// The program's start up to the point where WPF needs a screen (BaseApp.BaseMain runs BaseAppCore.Prepare first;
	/// BaseApp itself is a WPF Application, which Mono cannot load).
	/// </summary>
	[Collection("start")]
	public class StartTests : IDisposable
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "dtstart-" + Guid.NewGuid().ToString("N"));

		public StartTests()
		{
			BaseAppCore.DaemonEngine = new DaemonEngineStandIn(_folder);
		}

		public void Dispose()
		{
			BaseAppCore.DaemonEngine = null;
			Directory.Delete(_folder, true);
		}

		[Fact]
		public void StartReadsTheCommandLineKeepsTheHandedInEngineAndCreatesTheSettings()
		{
			IDaemonProEngine engine = BaseAppCore.DaemonEngine;

			BaseAppCore.Prepare(new[] { "-BurnImage", @"C:\images\disc.iso" });

			Assert.Equal("cpBurnImage", BaseAppCore.CommandLineAction);
			Assert.Equal(@"C:\images\disc.iso", BaseAppCore.CommandLineAdditionalParam);
			Assert.Same(engine, BaseAppCore.DaemonEngine);
			Assert.NotNull(BaseAppCore.settings);
			Assert.NotNull(BaseAppCore.UserPreferences);
		}

		[Fact]
		public void CreateImageSavesEveryPathWhereTheMainWindowReadsThem()
		{
			BaseAppCore.Prepare(new[] { "/CreateImage", @"C:\data\a", @"C:\data\b" });

			SerializableMap paths = new SerializableMap();
			paths.LoadMap(RegistryHelper.GetString("CommandLine", "PathsForImage", ""));
			string first, second, third;
			Assert.True(paths.GetValue("0", out first));
			Assert.True(paths.GetValue("1", out second));
			Assert.False(paths.GetValue("2", out third));
			Assert.Equal(@"C:\data\a", first);
			Assert.Equal(@"C:\data\b", second);
		}

		[Fact]
		public void ArgumentsWithoutASwitchNameNoAction()
		{
			BaseAppCore.Prepare(new[] { @"C:\images\disc.iso" });

			Assert.Equal("", BaseAppCore.CommandLineAction);
			Assert.Equal("", BaseAppCore.CommandLineAdditionalParam);
		}
	}
}
