using Microsoft.Extensions.DependencyInjection;
using Highway.Common.SystemReaders;
using Highway.HostStandIns;
using Highway.Windows;
using Highway.Windows.Utilities;
using Highway.Desktop.Pages;
using Avalonia.Controls;
using Highway.Desktop.Extensions;
using Scrutor;

namespace Highway.Desktop;

public static class DIContainerBootstrapping
{
    /// <summary>
    /// Bootstraps the OS-specific dependencies by adding singleton instances of the
    /// <see cref="WifiReader"/>, <see cref="NicsReader"/>, and <see cref="IFilterCheck"/>
    /// implementations to the provided <see cref="IServiceCollection"/>.
    /// </summary>
    /// <param name="services">The service collection to which the dependencies will be added.</param>
    /// <returns>The service collection with the OS-specific dependencies added.</returns>
    public static IServiceCollection BootstrapOSSpecificDependencies(this IServiceCollection services)
    {
        // Elsewhere than on Windows the stand-ins for the Windows host fill these slots.
        if (!OperatingSystem.IsWindows())
            return services
                .AddSingleton<WifiReader, HostWifiReader>()
                .AddSingleton<NicsReader, HostNicsReader>()
                .AddSingleton<IFilterCheck, FilterCheckBase>();

        // Each reader and the pipe client is a singleton, so every consumer shares one instance
        // for the application's lifetime.
        return services
            .AddSingleton<WifiReader, WindowsWifiReader>()
            .AddSingleton<NicsReader, WindowsNicsReader>()
            .AddSingleton<IFilterCheck, WindowsFilterCheck>()
            .AddSingleton<PipeClient>();
    }

    /// <summary>
    /// Bootstraps the UI services by scanning assemblies and registering implementations
    /// of `ViewModelBase`, `IOptionalNavItem`, and the windows and user controls from the `Pages` and `Extensions` namespaces.
    /// </summary>
    /// <param name="services">The service collection to which the services will be added.</param>
    /// <returns>The modified service collection.</returns>
    public static IServiceCollection BootstrapUIServices(this IServiceCollection services)
    {
        return services.Scan(scan =>
        {
            // View models in either namespace are registered with the Skip strategy, so a service
            // type that already has a registration is left as it is rather than gaining a second
            // one.
            scan.FromAssemblyOf<App>()
                .AddClasses(classes => classes
                .InNamespaces("Highway.Desktop.Pages", "Highway.Desktop.Extensions")
                .AssignableTo<ViewModelBase>())
                .UsingRegistrationStrategy(RegistrationStrategy.Skip)
                .AddClasses(classes => classes
                .InNamespaces("Highway.Desktop.Extensions")
                .AssignableTo<IOptionalNavItem>())
                .AsImplementedInterfaces()
                .AddClasses(classes => classes
                .InNamespaces("Highway.Desktop.Pages", "Highway.Desktop.Extensions")
                .AssignableToAny(typeof(Window), typeof(UserControl)))
                .AsSelf()
                .WithTransientLifetime();
        });
    }
}
