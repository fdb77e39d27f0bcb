using System;
using System.IO;

namespace ObneVik.Utils
{
	/// <summary>
	/// Reads a cue sheet for the data file it names (its first FILE line).
	/// </summary>
	public class CueFile
	{
		public string FilePath { get; private set; }

		/// <summary>
		/// False when the sheet cannot be read or names no file.
		/// </summary>
		public bool ParseCueFile(string cuePath)
		{
			try
			{
				foreach (string line in File.ReadAllLines(cuePath))
				{
					string text = line.Trim();
					if (!text.StartsWith("FILE ", StringComparison.OrdinalIgnoreCase))
						continue;
					text = text.Substring(5).Trim();
					int end = text.StartsWith("\"") ? text.IndexOf('"', 1) : text.IndexOf(' ');
					FilePath = text.StartsWith("\"") ? (end > 0 ? text.Substring(1, end - 1) : null) : (end > 0 ? text.Substring(0, end) : text);
					return !string.IsNullOrEmpty(FilePath);
				}
			}
			catch (Exception)
			{
			}
			return false;
		}
	}
}
