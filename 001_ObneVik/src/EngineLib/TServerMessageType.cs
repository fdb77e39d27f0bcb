using System.Runtime.InteropServices;

namespace EngineLib
{
	/// <summary>
	/// Numeric values are shared with the engine; keep the order.
	/// </summary>
	[TypeIdentifier("36EDDFF6-EBFB-41CC-BD63-B84833AA20A1", "EngineLib.TServerMessageType")]
	public enum TServerMessageType
	{
		smtError,
		smtWarning,
		smtInfo
	}
}
