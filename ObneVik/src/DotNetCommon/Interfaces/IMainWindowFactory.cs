/*
 * Declares the factory that builds the program's main window, a BaseMainWindow.
 */
namespace DotNetCommon.Interfaces
{
	public interface IMainWindowFactory
	{
		BaseMainWindow CreateMainWindow();
	}
}
