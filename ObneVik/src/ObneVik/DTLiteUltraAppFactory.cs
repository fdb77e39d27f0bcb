/*
 * Main registers this factory as BaseApp.MainAppFactory, and each CreateApp call returns a new
 * App.
 */
using DotNetCommon;
using DotNetCommon.Interfaces;

namespace ObneVik
{
	public class DTLiteUltraAppFactory : IAppFactory
	{
		public DotNetCommon.BaseApp CreateApp()
		{
			return new App();
		}
	}
}
