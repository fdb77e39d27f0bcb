/*
 * Lists the outcomes a license check can report, as held in TCheckingResultInfo.Result.
 */
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace EngineLib
{
	public enum TLicenseCheckingResult
	{
		/// <summary>
		/// Values are implicit and consecutive, lcrSuccess being 0 and lcrNeedLogin 28, so
		/// inserting or reordering a member shifts every later number.
		/// </summary>
		lcrSuccess,
		lcrFailed,
		lcrInvalidLicense,
		lcrRequestEmail,
		lcrTryLater,
		lcrTrialExpired,
		lcrConnectionError,
		lcrUncheckedWarning,
		lcrUncheckedTimeout,
		lcrSystemIdChanged,
		lcrOnAnotherSystemId,
		lcrNetServiceUnsupportedVersion,
		lcrApplicationIsCorrupted,
		lcrNetServiceConnectionError,
		lcrTrialWarning,
		lcrNotActivated,
		lcrUpdatePeriodRanOut,
		lcrDataFileSavingError,
		lcrSerialIsOld,
		lcrEmptyMultilicenseInstances,
		lcrSubscriptionAuthError,
		lcrUserAlreadyExists,
		lcrSubscriptionExpired,
		lcrSubscriptionDifferentOwner,
		lcrBlockedUser,
		lcrDTNetConnectionError,
		lcrEmailNotConfirmed,
		lcrPasswordChanged,
		lcrNeedLogin
	}
}
