// Stand-in for the Lemon.Hosting.AvaloniauiDesktop package, which the registry does not serve.
// Written for this project from the two calls its Program.cs makes.
using Avalonia;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Lemon.Hosting.AvaloniauiDesktop;

public static class AvaloniauiDesktopHosting
{
    /// <summary>
    /// Registers the application, built by the container, and the Avalonia app builder around it.
    /// </summary>
    public static IServiceCollection AddAvaloniauiDesktopApplication<TApplication>(this IServiceCollection services,
        Func<AppBuilder, AppBuilder> configureAppBuilder)
        where TApplication : Application
    {
        return services
            .AddSingleton<TApplication>()
            .AddSingleton(provider => configureAppBuilder(AppBuilder.Configure(provider.GetRequiredService<TApplication>)));
    }

    /// <summary>
    /// Starts the host, runs the desktop application on the calling thread until its last window
    /// closes, then stops the host.
    /// </summary>
    public static Task RunAvaloniauiApplication(this IHost host, string[] args)
    {
        host.Start();
        try
        {
            host.Services.GetRequiredService<AppBuilder>().StartWithClassicDesktopLifetime(args);
        }
        finally
        {
            host.StopAsync().GetAwaiter().GetResult();
        }
        return Task.CompletedTask;
    }
}
