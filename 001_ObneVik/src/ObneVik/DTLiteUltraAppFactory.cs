using DotNetCommon;
using DotNetCommon.Interfaces;

namespace ObneVik
{
	public class DTLiteUltraAppFactory : IAppFactory
	{
		public BaseApp CreateApp()
		{
			return new App();
		}
	}
}
