/*
 * Starts the desktop app. It sets up a Serilog file logger first, logs product and build details,
 * then builds a generic host whose services include the updater types, the settings page view
 * model and the Avalonia desktop application, and runs it until the UI exits. Any exception that
 * escapes startup or the run is logged as fatal, and the log is flushed in every case.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.ReactiveUI;
using Highway.Updater;
using Highway.Common;
using Highway.Common.Utilities;
using Highway.Desktop.Pages;
using Lemon.Hosting.AvaloniauiDesktop;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

using Serilog;
using Serilog.Events;
using Serilog.Extensions.Logging;
using Serilog.Sinks.File;

namespace Highway.Desktop
{
    internal sealed class Program
    {
        [STAThread]
        public static async Task Main(string[] args)
        {
            // The logger is built before anything else so that host and UI failures can be
            // recorded. The file name uses the date taken once at startup, so a session that runs
            // past midnight keeps writing to the start day's file. The size cap of 1073741824
            // bytes is 1 GiB.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .Enrich.FromLogContext()
                .WriteTo.File(path: Path.Combine(Path.GetTempPath(), $"Highway Network Scanner/logs/{DateTime.Now:yyyy-MM-dd}.log"),
                    restrictedToMinimumLevel: LogEventLevel.Verbose,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 1073741824L,
                    buffered: false,
                    retainedFileCountLimit: 7)
                .CreateLogger();

            try
            {
                // Log current app version on start.
                var productInfo = GetProductInfo();
                // GetProductInfo returns null when the assembly metadata cannot be read, so every
                // field is accessed with ?. and logs as empty rather than throwing.
                Log.Information("Starting {productName} {productVersion} {copyright} {publisher}",
                    productInfo?.Product, productInfo?.InformationalVersion, productInfo?.Copyright, productInfo?.Company);
                // Log current commit hash and branch along with build time stamp also to logs.
                Log.Debug("Built from source git branch '{branch}' at commit {commit} on {buildDate}", productInfo?.GitBranch, productInfo?.GitHash,
                    productInfo?.BuildTimeStamp?.ToString("F"));

                // The content root is set to the application's base directory, so host
                // configuration files resolve next to the executable and not in the current
                // working directory. The await completes only when the Avalonia application shuts
                // down.
                await ConfigureAppServices(Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { ContentRootPath = AppContext.BaseDirectory })).Build().RunAvaloniauiApplication(args);
            }
            catch (Exception exception)
            {
                Log.Fatal(exception, "Application terminated unexpectedly");
            }
            finally
            {
                // Ensure everything is flushed before the application ends.
                await Log.CloseAndFlushAsync();
            }
        }

        /// <summary>
        /// Passed as a delegate to AddAvaloniauiDesktopApplication, which uses it to configure the
        /// Avalonia AppBuilder with platform detection, the Inter font, trace logging and
        /// ReactiveUI.
        /// </summary>
        public static AppBuilder ConfigureAvaloniaAppBuilder(AppBuilder appBuilder)
            => appBuilder.UsePlatformDetect().WithInterFont().LogToTrace().UseReactiveUI();

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        internal static HostApplicationBuilder ConfigureAppServices(HostApplicationBuilder builder)
        {
            // Enable debug logging for Highway
            builder.Configuration["Logging:LogLevel:Highway"] = "Debug";
            // Add logging
            builder.Logging.AddSerilog();
            // Add Avalonia desktop application
            builder.Services
                .AddSerilog()
                .BootstrapOSSpecificDependencies()
                .BootstrapCommonDependencies()
                .AddTransient<IUpdaterSettings, UpdaterSettings>()
                .AddTransient<VersionPoster>()
                .AddTransient<UpdateChecker>()
                .AddTransient<DownloadManager>()
                .AddSingleton<UpdateService>()
                .AddSingleton<SettingsPageVm>()
                .BootstrapUIServices()
                .AddAvaloniauiDesktopApplication<App>(ConfigureAvaloniaAppBuilder);
            return builder;
        }

        private static ProductInfo? GetProductInfo()
        {
            try
            {
                return ProductInfo.Read(System.Reflection.Assembly.GetExecutingAssembly());
            }
            catch
            {
                return null;
            }
        }
    }
}
