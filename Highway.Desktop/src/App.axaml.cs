/*
 * Avalonia application entry that loads its XAML and, under a classic desktop lifetime, resolves
 * the main window from the injected service container, stores the lifetime statically, and ends
 * the process when shutdown is requested.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Highway.Desktop.Pages;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Highway.Desktop
{
    public class App : Application
    {
        private readonly IServiceProvider serviceProvider;

        public App(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Stays null unless the app runs under a classic desktop lifetime.
        /// </summary>
        public static IClassicDesktopStyleApplicationLifetime? DesktopLifetime { get; private set; }

        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);  // 一定要的
        }

        public override void OnFrameworkInitializationCompleted()
        {
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                DesktopLifetime = desktop;
                // Throws if MainWindow is not registered in the container.
                desktop.MainWindow = serviceProvider.GetRequiredService<MainWindow>();
                desktop.ShutdownRequested += (_, _) =>
                {
                    desktop.Shutdown();
                    // Ends the whole process with code 0 right after the lifetime's own shutdown.
                    Environment.Exit(0);
                };
            }

            base.OnFrameworkInitializationCompleted();
        }
    }
}
