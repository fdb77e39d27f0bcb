// Stand-in for the native engine's smaller services: supported formats, languages, crypt algorithms, hashes, grabber
// profiles and audio lists. Not the real engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using EngineLib;

namespace EngineStandIn
{
	/// <summary>The image (or audio) formats, one per SupportedFileType value: mask "*.ext", description "EXT".</summary>
	public class SupportedImagesStandIn : ISupportedImages, ISupportedAudioFiles
	{
		private static readonly SupportedFileType[] Audio = { SupportedFileType.sftAPE, SupportedFileType.sftFLAC };
		private readonly List<string> _extensions;

		public SupportedImagesStandIn(bool audio)
		{
			_extensions = Enum.GetValues(typeof(SupportedFileType)).Cast<SupportedFileType>()
				.Where(t => Audio.Contains(t) == audio && t != SupportedFileType.sftiSCSI)
				.Select(t => t.ToString().Substring(3).ToLowerInvariant()).ToList();
		}

		public static bool IsImageFile(string path)
		{
			return new SupportedImagesStandIn(false)._extensions.Contains(Path.GetExtension(path).TrimStart('.').ToLowerInvariant());
		}

		public int GetCount() { return _extensions.Count; }
		public ISupportedImage GetItem(int nIndex) { return new Format(_extensions[nIndex]); }
		ISupportedAudio ISupportedAudioFiles.GetItem(int Index) { return new Format(_extensions[Index]); }

		private class Format : ISupportedImage, ISupportedAudio
		{
			private readonly string _extension;
			public Format(string extension) { _extension = extension; }
			public string GetMask() { return "*." + _extension; }
			public string GetDescription() { return _extension.ToUpperInvariant(); }
		}
	}

	/// <summary>The languages given at construction, the first one active at start.</summary>
	public class LanguageManagerStandIn : ILanguageManager
	{
		private readonly List<Language> _languages;
		private Language _active;

		public LanguageManagerStandIn(IEnumerable<string> languageNames)
		{
			_languages = languageNames.Select(n => new Language(n)).ToList();
			_active = _languages.FirstOrDefault();
		}

		public int GetLanguagesCount() { return _languages.Count; }
		public ILanguage GetLanguageByIdx(int Index) { return _languages[Index]; }
		public ILanguage GetActiveLanguage() { return _active; }

		public void SetActiveLanguage(ILanguage pLang)
		{
			if (!_languages.Contains(pLang))
				throw Operation.Error(Operation.ErrorInvalidParameter);
			_active = (Language)pLang;
		}

		private class Language : ILanguage
		{
			private readonly string _name;
			public Language(string name) { _name = name; }
			public string GetName() { return _name; }

			/// <summary>The culture's own name for a language whose English name is known, else the name itself.</summary>
			public string GetNativeName()
			{
				var culture = CultureInfo.GetCultures(CultureTypes.NeutralCultures).FirstOrDefault(c => c.EnglishName == _name);
				return culture == null ? _name : culture.NativeName;
			}
		}
	}

	/// <summary>The hash and encryption algorithms a crypted container can use, numbered from 1.</summary>
	public class CryptInfoStandIn : ICryptInfo
	{
		private static readonly string[] Hashes = { "SHA-512", "RIPEMD-160", "Whirlpool" };
		private static readonly string[] Algorithms = { "AES", "Serpent", "Twofish" };

		public int HashesCount { get { return Hashes.Length; } }
		public int EncriptionAlgorithmsCount { get { return Algorithms.Length; } }
		public void GetHashInfo(int nIndex, out int pnHashId, out string pbsName) { pnHashId = nIndex + 1; pbsName = Hashes[nIndex]; }
		public void GetEncriptionAlgorithmInfo(int nIndex, out int pnEncAlgId, out string pbsName) { pnEncAlgId = nIndex + 1; pbsName = Algorithms[nIndex]; }
	}

	/// <summary>Real MD5 / SHA-256 of a file, with progress and cancel through the handler of its parameters.</summary>
	public class HashManagerStandIn : IHashManager
	{
		private string _lastHash;

		public void CreateHashParameters(out IHashParameters ppHashParameters) { ppHashParameters = new ParametersStandIn(); }

		public void CalculateHash(IHashParameters pHashParams)
		{
			var p = (ParametersStandIn)pHashParams;
			_lastHash = null;
			Operation.Run(p.LogHandler, p.Asynchronous, p.HashFilePath, report =>
			{
				using (HashAlgorithm algorithm = p.HashType == HashType.htMD5 ? (HashAlgorithm)MD5.Create() : SHA256.Create())
				using (var file = File.OpenRead(p.HashFilePath))
				using (var hashing = new CryptoStream(Stream.Null, algorithm, CryptoStreamMode.Write))
				{
					if (!Operation.Copy(file, hashing, -1, report))
						return Operation.EAbort;
					hashing.FlushFinalBlock();
					_lastHash = BitConverter.ToString(algorithm.Hash).Replace("-", "").ToLowerInvariant();
				}
				return Operation.Ok;
			});
		}

		public void GetLastHash(out string pHash) { pHash = _lastHash; }
	}

	/// <summary>Grabber profiles, each keeping the parameters last set on it.</summary>
	public class GrabberProfilesStandIn : IGrabberProfiles
	{
		private readonly List<Profile> _profiles = new List<Profile>
		{
			new Profile("Standard", new TProfileParams { nRetries = 3, bRetriesExist = 1 }),
			new Profile("Protected", new TProfileParams { nRetries = 10, bRetriesExist = 1, bDpmSpeedExist = 1, bSubchannelExist = 1, bHECExist = 1, bDpmHighPrecisionExist = 1 }),
		};

		public void RefreshInfo() { }
		public int GetCount() { return _profiles.Count; }
		public IGrabberProfile GetItem(int Index) { return _profiles[Index]; }

		private class Profile : IGrabberProfile
		{
			private readonly string _name;
			private TProfileParams _params;
			public Profile(string name, TProfileParams parameters) { _name = name; _params = parameters; }
			public void GetName(out string pbsName) { pbsName = _name; }
			public void GetDescriptionId(out int pDescriptionId) { pDescriptionId = 0; }
			public void GetParams(out TProfileParams pParams) { pParams = _params; }
			public void SetParams(TProfileParams Params) { _params = Params; }
		}
	}

	/// <summary>An audio track list over real files.</summary>
	public class AudioListStandIn : IAudioList
	{
		public class Track
		{
			public string Name, Author = "", FileName;
			public long StartPos, Size;
			public int Pause = 2;
		}

		public List<Track> Tracks { get; } = new List<Track>();

		public void Count(out int pnCount) { pnCount = Tracks.Count; }
		public void DeleteAll() { Tracks.Clear(); }
		public void DeleteItem(int nIndex) { Tracks.RemoveAt(nIndex); }
		public void AddFile(string bsTrackName, string bsFileName, long nStartPos, long nSize) { InsertFile(Tracks.Count, bsTrackName, bsFileName, nStartPos, nSize); }

		public void InsertFile(int nIndex, string bsTrackName, string bsFileName, long nStartPos, long nSize)
		{
			if (!File.Exists(bsFileName))
				throw Operation.Error(Operation.ErrorFileNotFound);
			Tracks.Insert(nIndex, new Track { Name = bsTrackName, FileName = bsFileName, StartPos = nStartPos, Size = nSize > 0 ? nSize : new FileInfo(bsFileName).Length - nStartPos });
		}

		public void IsFileSupported(string bsFileName, ref bool pvbSupported)
		{
			pvbSupported = new[] { ".wav", ".ape", ".flac", ".mp3" }.Contains(Path.GetExtension(bsFileName).ToLowerInvariant());
		}

		public void SwapElements(int nIndex1, int nIndex2)
		{
			var track = Tracks[nIndex1];
			Tracks[nIndex1] = Tracks[nIndex2];
			Tracks[nIndex2] = track;
		}

		public void CreateAudioFile(string fileName, out IAudioFile ppAudioFile)
		{
			ppAudioFile = new AudioFile();
			ppAudioFile.Open(fileName);
		}

		public void GetItem(int nIndex, out string pbsTrackName, out string pbsAuthor, out string pbsFileName, out int pnPause, out long pnSize, out long pnStartPos)
		{
			var t = Tracks[nIndex];
			pbsTrackName = t.Name;
			pbsAuthor = t.Author;
			pbsFileName = t.FileName;
			pnPause = t.Pause;
			pnSize = t.Size;
			pnStartPos = t.StartPos;
		}

		public void GetFileSize(string bsFileName, out long pnSize) { pnSize = new FileInfo(bsFileName).Length; }

		public void GetFileInfo(string bsFileName, out string bsTitle, out string bsAuthor)
		{
			bsTitle = Path.GetFileNameWithoutExtension(bsFileName);
			bsAuthor = "";
		}

		public void SetTitle(int nIndex, string bsTitle) { Tracks[nIndex].Name = bsTitle; }
		public void SetAuthor(int nIndex, string bsAuthor) { Tracks[nIndex].Author = bsAuthor; }
		public void SetPause(int nIndex, int nPause) { Tracks[nIndex].Pause = nPause; }

		private class AudioFile : IAudioFile
		{
			private FileStream _stream;
			public void Open(string pFileName) { _stream = File.OpenRead(pFileName); }
			public void Seek(long nPos) { _stream.Position = nPos; }
			public void Close() { _stream.Dispose(); }

			public void Read(IntPtr pBuffer, uint nBytes, out uint pReaded)
			{
				var buffer = new byte[nBytes];
				int read = _stream.Read(buffer, 0, buffer.Length);
				Marshal.Copy(buffer, 0, pBuffer, read);
				pReaded = (uint)read;
			}
		}
	}
}
