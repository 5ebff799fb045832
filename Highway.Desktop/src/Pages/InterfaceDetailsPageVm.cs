/*
 * Builds an ipconfig-style report for each network interface on the device. The constructor wires
 * the run command's error handler and then executes it once. Run refreshes the shared connectivity
 * snapshot and maps every NIC through Report, which emits label/value rows. Most address and
 * server rows appear only when the interface is up. Lists of values put the first value under a
 * label and the rest in unlabeled rows beneath it.
 */
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;
using System.Reactive;
using Highway.Common.NetworkState;
using Highway.Common.SystemReaders;
using Highway.Common.Utilities;
using Highway.Desktop.Utilities;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Highway.Desktop.Pages;

/// <summary>
/// Empty label and value, used to divide the address rows from the MAC and DHCP rows.
/// </summary>
public record Separator() : InterfaceDetailRow("","");

public class InterfaceDetailsPageVm : ViewModelBase, IPageVm
{
    private readonly ILogger<InterfaceDetailsPageVm> _logger;
    private readonly DeviceConnectivity _deviceConnectivity;
    public ReactiveCommand<Unit, Unit> RunCommand { get; set; }

    /// <summary>
    /// Never assigned; the interface default keeps the email button hidden for this page.
    /// </summary>
    public ReactiveCommand<Unit, Unit> EmailReportCommand { get; } = null!;

    /// <summary>
    /// Reactive, so replacing the whole collection in Run notifies the view.
    /// </summary>
    [Reactive] public ObservableCollection<IpConfigReport> InterfaceReports { get; set; }

    public InterfaceDetailsPageVm(ILogger<InterfaceDetailsPageVm> logger, DeviceConnectivity deviceConnectivity) : base(logger)
    {
        InterfaceReports = new ObservableCollection<IpConfigReport>();
        _logger = logger;
        _deviceConnectivity = deviceConnectivity;

        RunCommand = ReactiveCommand.Create(Run);

        // Exceptions thrown by Run reach the base OnError handler with this message instead of
        // going unobserved.
        RunCommand.ThrownExceptions
            .Subscribe(OnError("Failed to get network interface details"));

        // Runs at construction so the page fills without user action; the handler above must
        // already be subscribed to catch a first failure.
        RunCommand.Execute().Subscribe();
    }

    private void Run()
    {
        this.RunCommandState = RunCommandState.Running;
        // Wi-Fi details are not needed for this page, so only interface data is refreshed.
        _deviceConnectivity.Refresh(readWifi: false);

        // With no interfaces, the previous InterfaceReports are left in place and only the state
        // changes.
        if (_deviceConnectivity.AllNics.Any())
        {
            InterfaceReports = _deviceConnectivity.AllNics.Select(Report)
                .ToObservableCollection();
            
            this.RunCommandState = RunCommandState.Completed;
        }
        else
        {
            this.RunCommandState = RunCommandState.NoInterfaces;
        }
    }

    private static IpConfigReport Report(NicConnection network)
    {
        var nic = network.Nic;

        // A down interface gets a "Media disconnected" row, and its address, gateway, lease and
        // server rows are left out.
        bool isUp = nic.Status == OperationalStatus.Up;

        List<InterfaceDetailRow> rows =
        [
            new InterfaceDetailRow("Description:", nic.Description)
        ];

        if (!isUp)
            rows.Add(new InterfaceDetailRow("Media state:", "Media disconnected"));

        if (nic.DnsSuffix is { } dnsSuffix)
            rows.Add(new InterfaceDetailRow("Primary DNS suffix:", dnsSuffix));

        if (isUp)
            if (nic.Ipv4Address is {} ipv4Address)
                rows.Add(new InterfaceDetailRow("IPv4 address:", ipv4Address.ToString()));

        if (isUp)
            if (nic.Ipv4SubnetMask is {} ipv4SubnetMask)
                rows.Add(new InterfaceDetailRow("Subnet mask:", ipv4SubnetMask.ToString()));

        if (isUp)
            if (nic.GatewayIpAddresses is [var firstGateway, ..] gateways)
            {
                var otherGateways = gateways[1..];
                rows.Add(new InterfaceDetailRow("Default gateway", firstGateway.ToString()));

                rows.AddRange(otherGateways.Select(x => new InterfaceDetailRow(null, x.ToString())));
            }

        rows.Add(new Separator());

        rows.Add(new InterfaceDetailRow("Physical address (MAC):", StringReps.Print(nic.MacAddress)));

        if (nic.DhcpEnabled is { } dhcpEnabled)
            rows.Add(new InterfaceDetailRow("DHCP enabled:", StringReps.Is(dhcpEnabled, "Yes", "No")));

        if (isUp)
            if (nic.AutomaticAddressingEnabled is { } automaticAddressingEnabled)
                rows.Add(new InterfaceDetailRow("Autoconfiguration enabled:", StringReps.Is(automaticAddressingEnabled, "Yes", "No")));

        if (isUp)
            if (nic.DhcpLeaseExpires is { } dhcpLeaseExpires)
                rows.Add(new InterfaceDetailRow("Lease expires:", dhcpLeaseExpires.ToString("f")));

        if (isUp)
            if (nic.DhcpServerAddresses is [var firstDhcpServer, ..] dhcpServers)
            {
                var otherDhcpServers = dhcpServers[1..];
                rows.Add(new InterfaceDetailRow("DHCP server", firstDhcpServer.ToString()));

                rows.AddRange(otherDhcpServers.Select(x => new InterfaceDetailRow(null, x.ToString())));
            }

        if (isUp)
            if (nic.DnsServerAddresses is [var firstDnsServer, ..] dnsServers)
            {
                var otherDnsServers = dnsServers[1..];
                rows.Add(new InterfaceDetailRow("DNS server(s)", firstDnsServer.ToString()));

                rows.AddRange(otherDnsServers.Select(x => new InterfaceDetailRow(null, x.ToString())));
            }

        return new IpConfigReport(nic.Name, rows.ToArray());
    }
}
