/*
 * Holds one IServiceProvider in a static field so that code without constructor injection can
 * resolve services. Initialize must run first, or Services throws InvalidOperationException.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Highway.Desktop.Utilities;

public static class ServiceHelper
{
	static IServiceProvider? _serviceProvider;

	public static IServiceProvider Services =>
		_serviceProvider ?? throw new InvalidOperationException("Service helper not initialized!");

	public static void Initialize(IServiceProvider serviceProvider) => _serviceProvider = serviceProvider;

	/// <summary>
	/// GetService returns null or default for an unregistered type, while GetRequiredService
	/// throws.
	/// </summary>
	public static T GetService<T>() => Services.GetService<T>();
	public static object GetService(Type serviceType) => Services.GetService(serviceType);

	public static T GetRequiredService<T>() => Services.GetRequiredService<T>();
	public static object GetRequiredService(Type serviceType) => Services.GetRequiredService(serviceType);
}
