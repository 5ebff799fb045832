/*
 * Registers the shared network probes, network-state checks and reader services with a
 * dependency-injection container, and adds overloads that expose one implementation under two or
 * three service types. The overloads register the concrete type once and route each service type
 * to it through a factory.
 */
using Highway.Common.NetIO;
using Highway.Common.NetworkState;
using Highway.Common.SystemReaders;
using Microsoft.Extensions.DependencyInjection;

namespace Highway.Common;

public static class Bootstrapping
{
	public static IServiceCollection BootstrapCommonDependencies(this IServiceCollection services)
	{
		// Clients, scanner and protocol checks are singletons, so one instance is shared by all
		// consumers; the connectivity checks and reader manager are transient, so each resolution
		// builds a new one.
		return services
		 .AddSingleton<IPingClient, PingClient>()
		 .AddSingleton<ITcpClient, TcpClient>()
		 .AddSingleton<IHttpClient, HttpClient>()
		 .AddSingleton<ISmtpClient, SmtpClient>()
		 .AddSingleton<NetworkScanner>()
		 .AddSingleton<WanCheck>()
		 .AddSingleton<SmtpProtocolCheck>()
		 .AddTransient<HostConnectivity>()
		 .AddTransient<DeviceConnectivity>()
		 .AddTransient<ReaderManager>();
	}

	public static IServiceCollection AddSingleton<TService1, TService2, TImpl>(this IServiceCollection services)
	 where TService1 : class
	 where TService2 : class
	 where TImpl : class, TService1, TService2
	{
		// Each service type resolves through the concrete registration, so TImpl and both
		// interfaces return the same single instance; registering each interface directly against
		// TImpl would create a separate singleton per interface.
		return services
		 .AddSingleton<TImpl>().AddSingleton<TService1, TImpl>(x => x.GetRequiredService<TImpl>())
		 .AddSingleton<TService2, TImpl>(x => x.GetRequiredService<TImpl>());
	}

	public static IServiceCollection AddSingleton<TService1, TService2, TService3, TImpl>(this IServiceCollection services)
	 where TService1 : class
	 where TService2 : class
	 where TService3 : class
	 where TImpl : class, TService1, TService2, TService3
	{
		return services
		 .AddSingleton<TImpl>().AddSingleton<TService1, TImpl>(x => x.GetRequiredService<TImpl>())
		 .AddSingleton<TService2, TImpl>(x => x.GetRequiredService<TImpl>())
		 .AddSingleton<TService3, TImpl>(x => x.GetRequiredService<TImpl>());
	}

	public static IServiceCollection AddTransient<TService1, TService2, TImpl>(this IServiceCollection services)
	 where TService1 : class
	 where TService2 : class
	 where TImpl : class, TService1, TService2
	{
		// With transient lifetime the factory shares nothing: every resolution of any of the types
		// still builds a fresh TImpl, with its dependencies resolved as for the concrete
		// registration.
		return services
		 .AddTransient<TImpl>().AddTransient<TService1, TImpl>(x => x.GetRequiredService<TImpl>())
		 .AddTransient<TService2, TImpl>(x => x.GetRequiredService<TImpl>());
	}

	public static IServiceCollection AddTransient<TService1, TService2, TService3, TImpl>(this IServiceCollection services)
	 where TService1 : class
	 where TService2 : class
	 where TService3 : class
	 where TImpl : class, TService1, TService2, TService3
	{
		return services
		 .AddTransient<TImpl>().AddTransient<TService1, TImpl>(x => x.GetRequiredService<TImpl>())
		 .AddTransient<TService2, TImpl>(x => x.GetRequiredService<TImpl>())
		 .AddTransient<TService3, TImpl>(x => x.GetRequiredService<TImpl>());
	}
}
