// Stand-in for the native engine and its bus service: the one routine every stand-in operation reports through. Not
// the real engine.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using ElriNex;
using EngineLib;

namespace EngineStandIn
{
	/// <summary>Reports the progress of an operation; returns false once the caller asked to cancel.</summary>
	public delegate bool ProgressReport(double percent);

	public static class Operation
	{
		public const int Ok = 0;
		public const int ErrorFileNotFound = 2;
		public const int ErrorPathNotFound = 3;
		public const int ErrorInvalidParameter = 87;
		public const int ErrorCancelled = 1223;
		public const int ErrorNotFound = 1168;
		public const int ErrorLogonFailure = 1326;
		public const int ErrorConnectionRefused = 10061;
		public const int EAbort = unchecked((int)0x80004004);

		/// <summary>
		/// Runs work (on its own thread when bAsynch is set), reporting one stage, its progress and the finish with the
		/// work's result to the engine handler. A failing work reports its message as an error and finishes with its HRESULT.
		/// </summary>
		public static void Run(IMediaProcessLogHandler handler, int bAsynch, string title, Func<ProgressReport, int> work)
		{
			Action body = () =>
			{
				handler?.SetMaxStages(1);
				handler?.SetCurrentStage(1);
				handler?.OnBurnMessage(title, TMediaProcessLogMessageType.lmtInformation);
				int result;
				try
				{
					result = work(percent =>
					{
						handler?.OnSetProgress(percent);
						int canceled = 0;
						handler?.GetIsCanceled(out canceled);
						return canceled == 0;
					});
				}
				catch (Exception e)
				{
					handler?.OnBurnMessage(e.Message, TMediaProcessLogMessageType.lmtError);
					result = e.HResult == 0 ? EAbort : e.HResult;
				}
				handler?.OnFinish(result);
			};
			if (bAsynch != 0)
				new Thread(() => body()) { IsBackground = true }.Start();
			else
				body();
		}

		/// <summary>Runs a bus-service action, reporting its percent and the finish (a Win32 error, 0 on success).</summary>
		public static void Run(IDSAsyncResultHandler handler, Func<ProgressReport, int> work)
		{
			int result;
			try
			{
				result = work(percent =>
				{
					int canceled = 0;
					handler?.OnActionProcess((int)percent, out canceled);
					return canceled == 0;
				});
			}
			catch (IOException)
			{
				result = ErrorPathNotFound;
			}
			catch (UnauthorizedAccessException)
			{
				result = 5;
			}
			handler?.OnActionFinished(result);
		}

		/// <summary>Copies count bytes (all when negative) from source to destination; false when canceled.</summary>
		public static bool Copy(Stream source, Stream destination, long count, ProgressReport report, double from = 0, double to = 100)
		{
			long total = count < 0 ? source.Length - source.Position : count, done = 0;
			var buffer = new byte[64 * 1024];
			while (done < total)
			{
				int read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, total - done));
				if (read <= 0)
					break;
				destination.Write(buffer, 0, read);
				done += read;
				if (!report(from + (to - from) * done / total))
					return false;
			}
			return report(to);
		}

		/// <summary>Writes a file of the given size ending in a VHD footer (fixed or dynamic disk type).</summary>
		public static void WriteVhd(string fileName, long size, bool dynamic)
		{
			if (size <= 0)
				throw new ArgumentException("size", "size");
			var footer = new byte[512];
			System.Text.Encoding.ASCII.GetBytes("conectix").CopyTo(footer, 0);
			var sizeBytes = BitConverter.GetBytes(size);
			Array.Reverse(sizeBytes);
			sizeBytes.CopyTo(footer, 40);
			sizeBytes.CopyTo(footer, 48);
			footer[63] = (byte)(dynamic ? 3 : 2);
			using (var file = new FileStream(fileName, FileMode.Create))
			{
				file.SetLength(size);
				file.Position = size;
				file.Write(footer, 0, footer.Length);
			}
		}

		public static COMException Error(int win32Error)
		{
			return new COMException("Error " + win32Error, unchecked((int)0x80070000) | win32Error);
		}
	}
}
