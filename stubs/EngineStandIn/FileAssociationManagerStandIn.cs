// Stand-in for the native engine's file-association manager: keeps the associations in memory. Not the real engine.
using System.Collections.Generic;
using EngineLib;

namespace EngineStandIn
{
	public class FileAssociationManagerStandIn : IFileAssociationManager
	{
		private readonly HashSet<SupportedFileType> _associated = new HashSet<SupportedFileType>();

		/// <summary>Every type whose association was switched, in call order.</summary>
		public List<SupportedFileType> Switched { get; } = new List<SupportedFileType>();

		public int IsFileAssociated(SupportedFileType pFileType)
		{
			return _associated.Contains(pFileType) ? 1 : 0;
		}

		public void FileAssociationToString(SupportedFileType pFileType, out string pResult)
		{
			pResult = "*." + pFileType.ToString().Substring(3).ToLowerInvariant();
		}

		public int EnableFileAssociation(SupportedFileType pFileType, int bEnable)
		{
			Switched.Add(pFileType);
			if (bEnable != 0)
				_associated.Add(pFileType);
			else
				_associated.Remove(pFileType);
			return 1;
		}
	}
}
