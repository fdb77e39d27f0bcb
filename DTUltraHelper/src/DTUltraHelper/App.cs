/*
 * Runs an elevated helper that, when started with the service-mode argument, hosts
 * AdminOperationsService over a named pipe until the service goes idle. Main takes a named mutex
 * so only one instance hosts, starts the host on a worker thread and blocks on a shared
 * AutoResetEvent. The worker opens the host and polls AdminOperationsService's close flag, reset
 * flag and task counter once a second. When it stops, it tears the host down and signals the
 * event, which lets Main release the mutex and exit. Any other argument only logs and exits.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using DTUltraHelper.SharedClasses;
using UacHelper.SharedClasses;

namespace DTUltraHelper
{
    internal class App
    {
        /// <summary>
        /// Set once by the host thread after teardown; Main blocks on it, so Main keeps the mutex
        /// until the host is gone.
        /// </summary>
        private static AutoResetEvent wcfServiceAutoResetEvent = new AutoResetEvent(false);

        private static void Main(string[] args)
        {
            // Hooked first so that failures during startup are still traced; the handler only
            // logs.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;

            TraceWrite("DTUAC Helper application launched");
            TraceWrite("Application argument: " + args.FirstOrDefault());

            // Without the service-mode argument nothing is hosted and the process exits straight
            // away.
            if (args.FirstOrDefault() == Constants.LAUNCH_WCF_MODE_CMD_ARGS)
            {
                TraceWrite("Checking mutex...");
                bool isHostWrapperLaunch;

                // initiallyOwned is true, so createdNew tells whether this process created and now
                // owns the mutex; a second instance gets false and exits without hosting.
                var wcfModeMutex = new Mutex(true, Constants.WCF_MODE_MUTEX_NAME, out isHostWrapperLaunch);

                TraceWrite("Mutex is free: " + isHostWrapperLaunch);

                if (isHostWrapperLaunch)
                {
                    var wcfModeThread = new Thread(StartInWCFModeThread);
                    wcfModeThread.Start();

                    TraceWrite("Starting WCFService Host Wrapper");
                    TraceWrite("Waiting untill service releases autorResetEvent");

                    // ReleaseMutex must run on the thread that owns the mutex, which is this one,
                    // so Main waits here rather than leaving the release to the worker.
                    wcfServiceAutoResetEvent.WaitOne();
                    wcfModeMutex.ReleaseMutex();
                }
            }

            TraceWrite("Closing DTUAC Helper");
        }

        private static void StartInWCFModeThread()
        {
            using (var serviceHostInstance = new ServiceHost(typeof(AdminOperationsService),
                    new Uri("net.pipe://localhost")))
            {
                // All four timeouts are ten minutes so that long drive operations and idle
                // sessions are not cut off by the binding's default timeouts.
                var binding = new NetNamedPipeBinding
                {
                    SendTimeout = TimeSpan.FromMinutes(10),
                    CloseTimeout = TimeSpan.FromMinutes(10),
                    OpenTimeout = TimeSpan.FromMinutes(10),
                    ReceiveTimeout = TimeSpan.FromMinutes(10)
                };

                serviceHostInstance.AddServiceEndpoint(typeof(IAdminRequiredOperations), binding,
                    "DT10PipeBame");

                // Makes fault messages sent to the client carry exception details, whether or not
                // a debug behavior is already present.
                var metadataBehavior = serviceHostInstance.Description.Behaviors.Find<ServiceDebugBehavior>();
                if (metadataBehavior == null)
                {
                    serviceHostInstance.Description.Behaviors.Add(new ServiceDebugBehavior
                        { IncludeExceptionDetailInFaults = true });
                }
                else if (!metadataBehavior.IncludeExceptionDetailInFaults)
                    metadataBehavior.IncludeExceptionDetailInFaults = true;

                serviceHostInstance.Open();

                // Both values are used as milliseconds: each pass adds 1000 and sleeps 1000 ms, so
                // with no reset the loop ends after ten passes, about ten seconds.
                var waitingCounter = 0;
                var timeoutTimeInSeconds = 10000;
                var sleepTimeInSeconds = 1000;
                // The loop runs while no close is pending and the idle time is under the limit. It
                // also keeps running while any task is active, even after a close request.
                while ((!AdminOperationsService.ClosePending && waitingCounter < timeoutTimeInSeconds) ||
                       AdminOperationsService.RunningTasksCounter > 0)
                {
                    // A running task or a reset request from the service sets the idle time back
                    // to zero, so the ten seconds count from the last activity.
                    if (AdminOperationsService.RunningTasksCounter > 0 ||
                        AdminOperationsService.ResetHostWrapperWaitTimer)
                    {
                        waitingCounter = 0;
                        AdminOperationsService.ResetHostWrapperWaitTimer = false;
                        TraceWrite("Reseting current waiting time");
                    }

                    waitingCounter += sleepTimeInSeconds;
                    TraceWrite("Current waiting time: " + waitingCounter);
                    TraceWrite("Current running tasks count: " + AdminOperationsService.RunningTasksCounter);
                    Thread.Sleep(sleepTimeInSeconds);
                }

                TraceWrite("Aborting service");
                // Abort drops any open sessions instead of waiting for them to close gracefully.
                serviceHostInstance.Abort();

                TraceWrite("Disposing service");
                ((IDisposable)serviceHostInstance).Dispose();
            }

            // Reached only after the host is disposed; this wakes Main.
            wcfServiceAutoResetEvent.Set();
            TraceWrite("Releasing autoResetEvent");
        }

        private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // ExceptionObject is cast to Exception; tracing is all this handler does.
            var exception = (Exception)args.ExceptionObject;
            TraceWrite("got Unhandled Exception");
            TraceException(exception);
        }

        public static void TraceWrite(string traceString)
        {
            // Each line gets a fixed prefix and the time, for example "DTUACHelper: 9:5:3:42
            // text".
            Trace.WriteLine("DTUACHelper: " + TimeStamp + " " + traceString);
        }

        public static void TraceException(Exception e)
        {
            TraceWrite("Exception type: " + e.GetType());
            TraceWrite(e.Message);
            TraceWrite(e.StackTrace);
            var ex = e;
            // Walks the whole InnerException chain; inner entries log their message and stack
            // trace but not their type.
            while ((ex = ex.InnerException) != null)
            {
                TraceWrite("Inner Exception:");
                TraceWrite(ex.Message);
                TraceWrite(ex.StackTrace);
            }
        }

        private static string TimeStamp
        {
            get
            {
                // The parts are not zero-padded: 09:05:03.042 becomes 9:5:3:42.
                var rez = string.Empty;
                var dateTimeNow = DateTime.Now;
                rez += dateTimeNow.Hour + ":";
                rez += dateTimeNow.Minute + ":";
                rez += dateTimeNow.Second + ":";
                rez += dateTimeNow.Millisecond;
                return rez;
            }
        }
    }
}
