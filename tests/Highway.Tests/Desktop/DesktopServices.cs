using System.Collections.Concurrent;
using System.Reactive;
using Highway.Desktop;
using Highway.Desktop.Utilities;
using Highway.Tests.Common;
using Microsoft.Extensions.Hosting;

namespace Highway.Tests.Desktop;

/// <summary>
/// The program's own services (Program.ConfigureAppServices) with substitute network clients and
/// interface readers, its update server setting pointed at this machine.
/// </summary>
public class DesktopServices : CommonServices
{
    static DesktopServices() => RecordInteractions();

    /// <summary>
    /// What the main window does with the view models' errors and messages: here they are
    /// recorded, and no message's action button is pressed. The newest handler answers first.
    /// </summary>
    public static void RecordInteractions()
    {
        Interactions.Errors.RegisterHandler(context => { Errors.Add(context.Input); context.SetOutput(Unit.Default); });
        Interactions.InfoBarMsg.RegisterHandler(context => { InfoBarMessages.Add(context.Input); context.SetOutput(false); });
    }

    public static ConcurrentBag<Exception> Errors { get; } = [];

    public static ConcurrentBag<InfoBarMsg> InfoBarMessages { get; } = [];

    public IHost Build()
    {
        var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { ContentRootPath = AppContext.BaseDirectory });
        builder.Configuration["Updater:BaseUrl"] = "http://localhost";
        AddSubstitutes(Program.ConfigureAppServices(builder).Services);
        return builder.Build();
    }
}
