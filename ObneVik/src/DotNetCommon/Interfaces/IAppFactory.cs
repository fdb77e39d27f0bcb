namespace DotNetCommon.Interfaces
{
	/// <summary>Makes the program's Application object (BaseApp.MainAppFactory).</summary>
	public interface IAppFactory
	{
		BaseApp CreateApp();
	}
}
