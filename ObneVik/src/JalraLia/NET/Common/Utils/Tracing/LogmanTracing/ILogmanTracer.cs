namespace JalraLia.NET.Common.Utils.Tracing.LogmanTracing
{
	/// <summary>The program's trace sink (BaseApp.logger; BaseApp.TraceWrite writes through it once the App gives one).</summary>
	public interface ILogmanTracer
	{
		void Info(string message);
	}
}
