namespace Highway.Common;

/// <summary>
/// Static endpoints and provider lists used by the reachability checks.
/// </summary>
public static class Configuration
{
	/// <summary>
	/// Base URL for connection to ODOO server.
	/// </summary>
	public static Uri OdooEndpoint => new Uri("https://erp.fernvale.example");

	/// <summary>
	/// List of URLs for public well-known HTTP servers.
	/// Used to determine internet-uplink state.
	/// </summary>
	public static Uri[] CommonPublicHosts => new[]
	{
		new Uri("https://amazon.com"),
		new Uri("https://cloudflare.com"),
		new Uri("https://google.com")
	};

	/// <summary>
	/// URLs of well-known HTTP server endpoints.
	/// </summary>
	public static Uri[] WellKnownServerEndpoints => new[]
	{
		new Uri("http://connectivity-wl.tallmast.example/generate_204"),
		new Uri("http://connectivity-hq.tallmast.example/generate_204")
	};

	/// <summary>
	/// List of service providers for email.
	/// Used to determine reachability of service, internet uplink and providing connection endpoint.
	/// </summary>
	public static EmailService[] EmailServices => new[]
	{
		new EmailService(
			"Sunmere",
			new Uri("imap://mail.sunmere.example"),
			new short[] { 143, 993 },
			new Uri("smtp://mail.sunmere.example"),
			new short[] { 465, 587 }
		),
		new EmailService(
			"Kestrelnet",
			new Uri("imap://cloud.kestrelnet.example"),
			new short[] { 143, 993 },
			new Uri("smtp://cloud.kestrelnet.example"),
			new short[] { 465, 587 }
		),
		new EmailService(
			"Brookpost",
			new Uri("imap://mail.brookpost.example"),
			new short[] { 143, 993 },
			new Uri("smtp://mail.brookpost.example"),
			new short[] { 465, 587 }
		),
		new EmailService(
			"Gmail",
			new Uri("imap://imap.gmail.com"),
			new short[] { 993 },
			new Uri("smtp://smtp.gmail.com"),
			new short[] { 465, 587 }
		)
	};
}
