/*
 * Builds the MAUI application. It first sets up a Serilog file logger, then logs product details
 * and registers fonts, updater services and every page with its view model. It also routes
 * unhandled exceptions to the error interaction. The built container is handed to ServiceHelper
 * and to Splat's logging, so later service lookups and ReactiveUI logging go through it. Any
 * startup failure is logged as fatal and rethrown.
 */
namespace Highway.Desktop;

using System;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Reactive;
using CommunityToolkit.Maui;
using Common.Bootstrapping;
using Common.Utilities;
using Highway.Desktop.Pages;
using Highway.Desktop.Utilities;
using Highway.Updater;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Hosting;
using ReactiveUI;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Splat;
using Splat.Microsoft.Extensions.Logging;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        // The static logger is configured before the try, so failures during builder setup still
        // reach the log file, at every level down to Verbose. Files go under the temp folder and
        // are named by the local date at startup. Each file is capped at 1 GiB (1_073_741_824
        // bytes), and at most 7 files are kept.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Verbose()
            .Enrich.FromLogContext()
            .WriteTo.File(
                Path.Combine(Path.GetTempPath(), $"Highway Network Scanner/logs/{DateTime.Now:yyyy-MM-dd}.log"),
                fileSizeLimitBytes: 1_073_741_824,
                retainedFileCountLimit: 7)
            .CreateLogger();

        try
        {
            // This is null when reading the assembly's product info throws, which is why the log
            // call uses null-conditional access.
            var productInfo = GetProductInfo();
            Log.Information("Starting {productName} {productVersion} {copyright} {publisher}", productInfo?.Product, productInfo?.DisplayVersion, productInfo?.Copyright, productInfo?.Company);

            var builder = MauiApp.CreateBuilder()
                .UseMauiApp<App>()
                .UseMauiCommunityToolkit()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                    fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                });

            // Lets Debug entries from logging categories starting with Highway pass the Microsoft
            // logging filter; other categories keep whatever default level applies.
            builder.Configuration["Logging:LogLevel:Highway"] = "Debug";
            builder.Logging.AddSerilog();

            // AboutPageVm and UpdateService are singletons, while the other view models are
            // transient. Pages are transient too, so each menu selection in AppFlyout builds a new
            // page instance.
            builder.Services
                .AddSerilog()
                .BootstrapOSSpecificDependencies()
                .BootstrapCommonDependencies()
                .AddTransient<IUpdaterSettings, UpdaterSettings>()
                .AddTransient<VersionPoster>()
                .AddTransient<UpdateChecker>()
                .AddTransient<DownloadManager>()
                .AddSingleton<UpdateService>()
                .AddTransient<ConnectionTestPageVm>()
                .AddTransient<NetworkScannerPageVm>()
                .AddTransient<InterfaceDetailsPageVm>()
                .AddTransient<TestHostPageVm>()
                .AddSingleton<AboutPageVm>()
                .AddTransient<ConnectionTestPage>()
                .AddTransient<NetworkScannerPage>()
                .AddTransient<InterfaceDetailsPage>()
                .AddTransient<TestHostPage>()
                .AddTransient<AboutPage>()
                .AddTransient<MainPage>();

            AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            {
                try
                {
                    // Shows the error through the interaction when a handler is registered; the
                    // crash is logged below either way.
                    Utilities.Interactions.Errors.Handle((Exception)e.ExceptionObject).Subscribe();
                }
                catch (UnhandledInteractionException<Exception, Unit>)
                {
                    // Ignore these - they're being displayed using a message box
                }

                Log.Fatal((Exception)e.ExceptionObject, "Unhandled exception!");
            };

            var app = builder.Build();
            // Must run before anything resolves through ServiceHelper, such as AppFlyout's
            // constructor and its page lookups.
            ServiceHelper.Initialize(app.Services);

            var loggerFactory = app.Services.GetRequiredService<ILoggerFactory>();
            // Sends Splat and ReactiveUI logging into the same logger factory, and from there into
            // Serilog.
            Locator.CurrentMutable.UseMicrosoftExtensionsLoggingWithWrappingFullLogger(loggerFactory);

            return app;
        }
        catch (Exception ex)
        {
            Log.Fatal(ex, "Application terminated unexpectedly");
            // Rethrown after logging, so startup still fails instead of going on with a half-built
            // app.
            throw;
        }
    }

    private static ProductInfo GetProductInfo()
    {
        try
        {
            // Any failure while reading product info is swallowed, and null is returned in its
            // place.
            return ProductInfo.Read(System.Reflection.Assembly.GetExecutingAssembly());
        }
        catch
        {
            return null!;
        }
    }
}
