namespace JalraLia.NET.Common.Utils.Tracing.LogmanTracing
{
	/// <summary>The program's trace sink (BaseApp.TraceWrite writes through it once the App gives one).</summary>
	public interface ILogmanTracer
	{
		void Write(string message);
	}
}
