/*
 * Server message severity for TCheckingResultInfo.MessageType: error 0, warning 1, info 2.
 */
using System.Runtime.InteropServices;

namespace EngineLib
{
	public enum TServerMessageType
	{
		smtError,
		smtWarning,
		smtInfo
	}
}
