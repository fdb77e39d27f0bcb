using System.Diagnostics;
using JalraLia.NET.Common.Utils.Tracing.LogmanTracing;

namespace ObneVik
{
	/// <summary>The App's tracer: the system's event tracing is an outside host, so the lines go to the trace listeners.</summary>
	public class LiteETWTracerWrapper : ILogmanTracer
	{
		public void Info(string message)
		{
			Trace.WriteLine(message, "ObneVik");
		}
	}
}
