/*
 * Starts the Windows Forms application: it installs handlers for UI-thread, other-thread and
 * unobserved task exceptions, each of which writes a crash log and shows a message box, then
 * checks dependencies, builds the service container and runs the main form. Services stays null
 * until BuildServiceProvider returns, so VoiceManager must not be read earlier.
 */
using System.Diagnostics;
using MeldeTro.Application.Voice;
using MeldeTro.Infrastructure.Settings;
using MeldeTro.Infrastructure.Voice;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace MeldeTro
{
    static class Program
    {
        public static IServiceProvider Services { get; private set; } = null!;

        /// <summary>
        /// Resolved from the container on every access and throws if VoiceManager is not
        /// registered.
        /// </summary>
        public static VoiceManager VoiceManager => Services.GetRequiredService<VoiceManager>();

        [STAThread]
        static void Main()
        {
            // CatchException sends UI-thread exceptions to ThreadException, after which the
            // message loop keeps running.
            System.Windows.Forms.Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            System.Windows.Forms.Application.ThreadException += (_, eventArgs) =>
            {
                ReportUnhandledException(eventArgs.Exception, "Se produjo un error inesperado, pero Designer 3D intentara seguir abierto.");
            };
            // ExceptionObject need not be an Exception, so it is wrapped; the process still ends
            // after this handler returns.
            AppDomain.CurrentDomain.UnhandledException += (_, eventArgs) =>
            {
                ReportUnhandledException(eventArgs.ExceptionObject as Exception ?? new InvalidOperationException("Unhandled non-exception error."), "Se produjo un error fatal en Designer 3D.");
            };
            TaskScheduler.UnobservedTaskException += (_, eventArgs) =>
            {
                ReportUnhandledException(eventArgs.Exception, "Se produjo un error en segundo plano, pero Designer 3D intentara seguir abierto.");
                // Marking the exception observed keeps it from being rethrown later.
                eventArgs.SetObserved();
            };

            ApplicationConfiguration.Initialize();

            // Check dependencies before proceeding
            if (!DependencyChecker.EnsureDependencies())
            {
                // User chose to exit or critical error occurred
                return;
            }

            // Built only after the dependency check, so an early exit creates no services.
            Services = BuildServiceProvider();

            System.Windows.Forms.Application.Run(new MainForm());
        }

        static IServiceProvider BuildServiceProvider()
        {
            // Build configuration from JSON
            var config = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("voice-config.json", optional: true, reloadOnChange: false)
                .Build();

            // Register services
            var services = new ServiceCollection();

            // Add logging with file provider
            services.AddLogging(builder =>
            {
                builder.SetMinimumLevel(LogLevel.Debug);
                builder.AddProvider(new FileLoggerProvider());
            });

            services.AddVoiceProviders(config);
            return services.BuildServiceProvider();
        }

        static void ReportUnhandledException(Exception exception, string message)
        {
            try
            {
                // The log is written before the message box, so a failed write also suppresses the
                // box.
                var logPath = WriteExceptionLog(exception);
                MessageBox.Show(
                    $"{message}{Environment.NewLine}{Environment.NewLine}{exception.Message}{Environment.NewLine}{Environment.NewLine}Log: {logPath}",
                    "Designer 3D",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            catch
            {
                // Last-resort handler: avoid throwing from an exception reporter.
            }
        }

        static string WriteExceptionLog(Exception exception)
        {
            var logDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Designer3D", "logs");
            Directory.CreateDirectory(logDirectory);
            // The local-time stamp goes down to milliseconds, so crashes in the same second get
            // separate files.
            var logPath = Path.Combine(logDirectory, $"crash-{DateTime.Now:yyyyMMdd-HHmmssfff}.log");
            File.WriteAllText(logPath, exception.ToString());
            return logPath;
        }
    }
}
