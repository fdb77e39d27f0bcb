/*
 * Declares a factory returning the preferences window as a plain WPF Window.
 */
using System.Windows;

namespace DotNetCommon.Interfaces
{
	public interface IPreferencesWindowFactory
	{
		Window CreatePreferencesWindow();
	}
}
