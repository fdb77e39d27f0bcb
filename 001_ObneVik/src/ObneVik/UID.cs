namespace ObneVik
{
	/// <summary>
	/// Named string keys of the program's language resource (looked up through DTLocalization.GetString(Enum); their
	/// numeric ids are not in the repo).
	/// </summary>
	public enum UID
	{
		IDS_PROVIDING_CONNECTION_FAILURE,
		IDS_DTNETSERVICE_NOT_FOUND
	}
}

namespace JalraLia.NET.Common
{
	/// <summary>Named string keys of the shared language resource (see ObneVik.UID).</summary>
	public enum UID
	{
		IDS_ERROR_DTNETSERVICE_CORRUPTION_PLEASE_REINSTALL_APPLICATION
	}
}
