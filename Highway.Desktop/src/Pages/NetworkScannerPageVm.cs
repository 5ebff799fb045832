/*
 * Scans the local network reachable through the first connected interface and shows the results as
 * bindable properties. The constructor refreshes connectivity, picks the interface and sets the
 * starting run state, and those two values decide whether RunCommand can run. RunAsync performs
 * the scan, fills the name, detail rows and address list, then sets the state to Completed, which
 * shows the report button. EmailReportCommand is enabled once both an interface and a scan result
 * exist. SendEmail renders the result to HTML and opens a mail draft with it attached.
 */
using System.Collections.ObjectModel;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using Highway.Common.NetIO;
using Highway.Common.NetworkState;
using Highway.Common.Reports;
using Highway.Common.SystemReaders;
using Highway.Common.Utilities;
using Highway.Desktop.Utilities;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using PingReply = Highway.Common.NetIO.PingReply;

namespace Highway.Desktop.Pages;

public class NetworkScannerPageVm : ViewModelBase, IPageVm
{
    [Reactive] public string NetworkName { get; set; } = null!;

    [Reactive] public ObservableCollection<InterfaceDetailRow> NetworkDetails { get; set; } = new();

    public ReactiveCommand<Unit, Unit> RunCommand { get; }

    public ReactiveCommand<Unit, Unit> EmailReportCommand { get; }

    [ObservableAsProperty] public bool ShowEmailReportButton { get; }

    [Reactive] public NicConnection CurrentInterface { get; set; } = null!;

    [Reactive] public NetworkScanResult NetworkScanResult { get; set; } = null!;

    [Reactive] public ObservableCollection<NetworkIpAddressItem> NetworkIpAddressItems { get; set; } = new();

    private readonly DeviceConnectivity _deviceConnectivity;
    private readonly ILogger<NetworkScannerPageVm> _logger;

    public NetworkScannerPageVm(DeviceConnectivity deviceConnectivity, ILogger<NetworkScannerPageVm> logger)
        : base(logger)
    {
        _deviceConnectivity = deviceConnectivity;
        _logger = logger;
        _deviceConnectivity.Refresh(false);
        // Takes the first connected interface; with none it is null, and the NoNetwork state keeps
        // RunCommand disabled.
        CurrentInterface = _deviceConnectivity.ConnectedNics.FirstOrDefault()!;
        if (CurrentInterface is null)
            RunCommandState = RunCommandState.NoNetwork;

        // An interface with IPv6 but no IPv4 is marked IPv6NotSupported, which also disables
        // RunCommand even though an interface is present.
        if (CurrentInterface is { Nic: { SupportsIPv4: false, SupportsIPv6: true } })
            RunCommandState = RunCommandState.IPv6NotSupported;

        // The enable condition is re-evaluated whenever CurrentInterface or RunCommandState
        // changes, so later state changes can enable or disable the command.
        RunCommand = ReactiveCommand.CreateFromTask(
            RunAsync,
            this
                .WhenAnyValue(x => x.CurrentInterface, y => y.RunCommandState)
                .Select(x => x is { Item1: not null, Item2: not (RunCommandState.NoNetwork or RunCommandState.IPv6NotSupported) }));

        // Exceptions thrown by RunAsync go to the shared OnError handler with this message instead
        // of being left unobserved.
        RunCommand.ThrownExceptions.Subscribe(
            OnError("Failed to run network scan"));

        EmailReportCommand = ReactiveCommand.Create(
            SendEmail,
            this
                .WhenAnyValue(x => x.CurrentInterface, x => x.NetworkScanResult)
                .Select(x => x is { Item1: not null, Item2: not null }));

        EmailReportCommand.ThrownExceptions.Subscribe(
            OnError("Failed to compose email with scan results"));

        // The button starts hidden and shows only in Completed, so a rerun, which sets Running,
        // hides it until the scan succeeds again.
        this
            .WhenAnyValue(x => x.RunCommandState)
            .Select(x => x == RunCommandState.Completed)
            .ToPropertyEx(this, vm => vm.ShowEmailReportButton, false);
    }

    private async Task RunAsync()
    {
        if (CurrentInterface is null)
            return;

        RunCommandState = RunCommandState.Running;
        // Clearing the old result disables EmailReportCommand while the scan runs, because its
        // condition needs a non-null result.
        NetworkScanResult = null!;

        var nic = CurrentInterface.Nic;
        // A failed scan has shown its error and yields the default result; the page goes back to
        // Pending instead of reading the missing result.
        var (_, scanResult) = await this.Try(
            _deviceConnectivity.ScanInterfaceNetwork(nic.Name),
            default);
        if (scanResult is null)
        {
            RunCommandState = RunCommandState.Pending;
            return;
        }

        // The result is assigned before the address list is built, because that list is read from
        // NetworkScanResult.ValidAddresses.
        NetworkScanResult = scanResult;
        NetworkName = CurrentInterface.NetworkName;
        NetworkDetails = GetNetworkDetails(nic);
        NetworkIpAddressItems = NetworkScanResult.ValidAddresses
            .Select(MapAddressItem(nic))
            .ToObservableCollection();

        RunCommandState = RunCommandState.Completed;
    }

    /// <summary>
    /// Builds label/value rows in which only the first address of each list carries a label and the
    /// rest get a null label as continuation rows. For example, gateways A and B give ("Default
    /// gateway", A) then (null, B). An empty list adds no rows.
    /// </summary>
    private static ObservableCollection<InterfaceDetailRow> GetNetworkDetails(Nic nic)
    {
        List<InterfaceDetailRow> sourceCollection =
        [
            new InterfaceDetailRow("Interface name:", nic.Name),
            new InterfaceDetailRow("This device:", nic.Ipv4Address?.ToString()),
        ];

        if (nic.GatewayIpAddresses is [var firstGateway, .. var otherGateways])
        {
            sourceCollection.Add(new InterfaceDetailRow("Default gateway", firstGateway.ToString()));
            sourceCollection.AddRange(otherGateways.Select(x => new InterfaceDetailRow(null, x.ToString())));
        }

        if (nic.DhcpServerAddresses is [var firstDhcpServer, .. var otherDhcpServers])
        {
            sourceCollection.Add(new InterfaceDetailRow("DHCP server", firstDhcpServer.ToString()));
            sourceCollection.AddRange(otherDhcpServers.Select(x => new InterfaceDetailRow(null, x.ToString())));
        }

        if (nic.DnsServerAddresses is [var firstDnsServer, .. var otherDnsServers])
        {
            sourceCollection.Add(new InterfaceDetailRow("DNS server(s)", firstDnsServer.ToString()));
            sourceCollection.AddRange(otherDnsServers.Select(x => new InterfaceDetailRow(null, x.ToString())));
        }

        return sourceCollection.ToObservableCollection();
    }

    private static Func<PingReply, NetworkIpAddressItem> MapAddressItem(Nic nic)
        => pingReply =>
        {
            // The static Equals compares the two addresses and gives false when exactly one of
            // them is null.
            var isThisDevice = Equals(pingReply.Address, nic.Ipv4Address);
            var isTimedOut = pingReply.Status == IPStatus.TimedOut;

            return new NetworkIpAddressItem(
                pingReply.Address,
                (int)pingReply.RoundtripTime.GetValueOrDefault(int.MaxValue),
                StringReps.Print(pingReply.PhysicalAddress),
                pingReply.DnsHostName,
                isThisDevice,
                isTimedOut);
        };

    private void SendEmail()
    {
        var htmlBody = new NetworkScanReport(CurrentInterface, NetworkScanResult).RenderHtml();

        var subject = $"Network Scan of {CurrentInterface.NetworkName}";
        // The subject doubles as the plain-text body; the full report travels as the HTML
        // attachment.
        using var mailMessage = new MailMessage("someone@example.com", "support@vendor.example", subject, subject);
        using var stream = new MemoryStream();
        using var sw = new StreamWriter(stream);
        sw.Write(htmlBody);
        // Flush pushes the buffered text into the stream, and the rewind lets the attachment read
        // it from the first byte.
        sw.Flush();
        stream.Position = 0;

        mailMessage.Attachments.Add(new Attachment(stream, subject + ".html"));

        // The draft opens before the using declarations dispose the message, writer and stream
        // when the method returns.
        EmailDraft.Open(mailMessage);
    }
}
