/*
 * License kinds; ltSubscription is pinned to 8, while the others run 0 to 3.
 */
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace EngineLib
{
	public enum TLicenseType
	{
		ltNotSelected,
		ltFree,
		ltTrial,
		ltPaid,
		ltSubscription = 8
	}
}
