/*
 * Runs the elevated helper process. It does work only when started with the argument "wcfMode" and
 * when no other holder of the named mutex exists. Main then starts two threads. One hosts
 * AdminOperationsService on a named pipe, and the other runs the WPF application on an STA thread
 * while Main waits for it. The host thread stays up until the service sets ClosePending or about
 * 10 s pass idle, and it always waits while RunningTasksCounter is above zero. It then shuts down
 * the WPF dispatcher, which ends the application thread and lets Main release the mutex.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using System.Windows;
using System.Linq;
using DTUacHelper;
using DTUltraHelper;
using UacHelper.SharedClasses;

namespace UacHelper
{
    public class UacHelperBaseApp : Application
    {
        public UacHelperBaseApp()
        {
            SessionEnding += Application_SessionEnding;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The window is shown but kept out of view, with zero width and height and a top far
            // below any screen.
            MainWindow mainWindow = new MainWindow
            {
                Title = "DAEMON Tools Lite",
                Width = 0,
                Height = 0,
                Top = 999999,
            };
            mainWindow.Show();
        }

        /// <summary>
        /// While any service task runs, this asks Windows not to end the logoff or shutdown
        /// session.
        /// </summary>
        private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            if (AdminOperationsService.RunningTasksCounter > 0)
            {
                e.Cancel = true;
            }
        }

        private static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;

            TraceWrite("DTUAC Helper application launched");

            TraceWrite("Application argument: " + args.FirstOrDefault());

            // With any other argument, or none, Main goes straight to the closing trace and the
            // process exits.
            string runtimeMode = args.FirstOrDefault();

            if (runtimeMode == "wcfMode")
            {
                TraceWrite("Checking mutex...");

                bool wcfModeLaunched;

                // initiallyOwned together with the out flag gives this thread ownership only when
                // it creates the named mutex. A second "wcfMode" process gets false and does
                // nothing.
                var mutex = new Mutex(true, "DT10MutexName", out wcfModeLaunched);

                TraceWrite("Mutex is free: " + wcfModeLaunched);

                if (wcfModeLaunched)
                {
                    Thread t = new Thread(StartInWCFModeThread);
                    
                    t.Start();

                    TraceWrite("Starting WCFService Host Wrapper");

                    TraceWrite("Waiting untill service releases autorResetEvent");

                    // WPF needs an STA thread. Join blocks Main until app.Run returns, and that
                    // happens when the host thread calls InvokeShutdown on the dispatcher.
                    Thread wpf = new Thread(() => CreateMainApp(args));
                    wpf.SetApartmentState(ApartmentState.STA);
                    wpf.Start();
                    wpf.Join();

                    // A mutex must be released by the thread that owns it, and that is Main, which
                    // created it.
                    mutex.ReleaseMutex();
                }
            }
            TraceWrite("Closing DTUAC Helper");
        }

        protected static void CreateMainApp(string[] args)
        {
            UacHelperBaseApp app = new UacHelperBaseApp();
            app.Run();
        }

        private static void StartInWCFModeThread()
        {
            using (var host = new ServiceHost(typeof(AdminOperationsService),
                new[] {new Uri(@"net.pipe://localhost")}))
            {
                NetNamedPipeBinding aobBinding = new NetNamedPipeBinding();

                // Long operations such as formatting or writing a drive can keep a call busy, so
                // every binding timeout is set to 10 minutes.
                aobBinding.SendTimeout = TimeSpan.FromMinutes(10);
                aobBinding.CloseTimeout = TimeSpan.FromMinutes(10);
                aobBinding.OpenTimeout = TimeSpan.FromMinutes(10);
                aobBinding.ReceiveTimeout = TimeSpan.FromMinutes(10);

                host.AddServiceEndpoint(typeof (IAdminRequiredOperations), aobBinding, "DT10PipeBame");
                
                // This turns on exception details in faults whether or not the behaviour is
                // already present, so clients receive the service's exception message.
                var debug = host.Description.Behaviors.Find<ServiceDebugBehavior>();

                if (debug == null)
                {
                    host.Description.Behaviors.Add(new ServiceDebugBehavior () { IncludeExceptionDetailInFaults = true });
                }
                else
                {
                    if (!debug.IncludeExceptionDetailInFaults)
                    {
                        debug.IncludeExceptionDetailInFaults = true;
                    }
                }

                host.Open();

                // Counter arithmetic example: with no tasks and no reset, ten 1000 ms ticks bring
                // waitingTimerMS to 10000 and the loop ends. A running task resets the counter to
                // 0 and then adds 1000 on every tick. Once the last task finishes, about nine more
                // idle seconds remain unless ClosePending is set.
                int waitingTimerMS = 0;
                const int waitingTimeoutMilisec = 10*1000;
                const int timerTick = 1000;
                
                while ((!AdminOperationsService.ClosePending && waitingTimerMS < waitingTimeoutMilisec) || AdminOperationsService.RunningTasksCounter > 0)
                {
                    // ResetHostWrapperWaitTimer is a one-shot request from the service. It is
                    // cleared here right after it restarts the idle count.
                    if (AdminOperationsService.RunningTasksCounter > 0 || AdminOperationsService.ResetHostWrapperWaitTimer)
                    {
                        waitingTimerMS = 0;

                        AdminOperationsService.ResetHostWrapperWaitTimer = false;

                        TraceWrite("Reseting current waiting time");
                    }

                    waitingTimerMS += timerTick;

                    TraceWrite("Current waiting time: " + waitingTimerMS);

                    TraceWrite("Current running tasks count: " +
                        AdminOperationsService.RunningTasksCounter);
                    Thread.Sleep(timerTick);
                }

                TraceWrite("Aborting service");
                // Abort drops open channels at once instead of waiting up to the 10-minute
                // CloseTimeout. After it, the dispatcher shutdown below ends the WPF thread.
                host.Abort();
                TraceWrite("Disposing service");
                ((IDisposable)host).Dispose();
            }
            //Force main thread termination
            Current.Dispatcher.InvokeShutdown();

            TraceWrite("Releasing autoResetEvent");
        }

        /// <summary>
        /// This only logs the exception; the runtime still ends the process afterwards.
        /// </summary>
        private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            Exception exception = (Exception)args.ExceptionObject;
            TraceWrite("got Unhandled Exception");
            TraceException(exception);
        }

        public static void TraceWrite(string traceString)
        {
            Trace.WriteLine("DTUACHelper: " + TimeStamp + " " + traceString);
        }

        /// <summary>
        /// Logs the outer exception with its type, then walks the InnerException chain and logs
        /// each inner message and stack trace.
        /// </summary>
        public static void TraceException(Exception e)
        {
            TraceWrite("Exception type: " + e.GetType());
            TraceWrite(e.Message);
            TraceWrite(e.StackTrace);
            Exception inner = e;
            while ((inner = inner.InnerException) != null)
            {
                TraceWrite("Inner Exception:");
                TraceWrite(inner.Message);
                TraceWrite(inner.StackTrace);
            }
        }

        /// <summary>
        /// The fields are not zero-padded, so 09:05:07.042 is written as "9:5:7:42".
        /// </summary>
        private static string TimeStamp
        {
            get
            {
                string timestamp = string.Empty;

                DateTime now = DateTime.Now;
                timestamp += String.Format("{0}:{1}:{2}:{3}", now.Hour, now.Minute, now.Second, now.Millisecond);
                return timestamp;
            }
        }
    }
}
