/*
 * Checks whether a user-entered host name or IP address and port can be reached, and turns the
 * result into a host (DNS) check and a port check. Data-annotation validation of the input decides
 * whether RunCommand can run. RunCommand clears the previous results, picks hostname or IP
 * reachability, and maps the returned status subtype onto HostCheck and PortCheck. RunCommandState
 * moves to Running and then Completed, or to Pending through the base error handler on failure.
 * SelectTestItemCommand toggles which check's details are shown.
 */
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Reactive;
using System.Reactive.Linq;
using Highway.Common.NetworkState;
using Highway.Desktop.Views;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Highway.Desktop.Pages
{
    public class TestHostPageVm : ViewModelBase, IPageVm
    {
        private readonly ILogger<TestHostPageVm> _logger;
        private readonly HostConnectivity _hostConnectivity;

        /// <summary>
        /// The validation in canRun checks this pattern. It accepts a dotted host name ending in a
        /// 2–63 letter label, an IPv4 address with octets 0–255, or an IPv6 address written in full
        /// or with '::' before the last group.
        /// </summary>
        [Reactive]
        [RegularExpression("((?=^.{4,253}$)(^((?!-)[a-zA-Z0-9-]{1,63}(?<!-)\\.)+[a-zA-Z]{2,63}$)|^(?:(?:25[0-5]|2[0-4]\\d|1?\\d{1,2})(?:\\.(?!$)|$)){4}$|^((([0-9A-Fa-f]{1,4}:){1,6}:)|(([0-9A-Fa-f]{1,4}:){7}))([0-9A-Fa-f]{1,4})$)", ErrorMessage = "Enter a valid hostname (example.com) or IP address (192.168.1.1)")]
        public string HostnameOrIpAddress { get; set; }

        /// <summary>
        /// A double so it can hold NaN, the initial no-port value; Range limits a runnable port to
        /// 1–65535.
        /// </summary>
        [Reactive]
        [Range(1d, 65535d)]
        public double Port { get; set; }

        [Reactive]
        public StatusItemViewModel? HostCheck { get; private set; }

        [Reactive]
        public StatusItemViewModel? PortCheck { get; private set; }

        [Reactive]
        public SelectedTestItem<RemoteHostTestItem> SelectedTestItem { get; private set; }

        public ReactiveCommand<Unit, Unit> RunCommand { get; }
        public ReactiveCommand<Unit, Unit> EmailReportCommand { get; } = null;
        public ReactiveCommand<RemoteHostTestItem, Unit> SelectTestItemCommand { get; }

        public TestHostPageVm(ILogger<TestHostPageVm> logger, DeviceConnectivity deviceConnectivity, HostConnectivity hostConnectivity)
            : base(logger)
        {
            HostnameOrIpAddress = "";
            Port = double.NaN;
            _logger = logger;
            _hostConnectivity = hostConnectivity;

            // Refreshed once here; HasConnectedNics both sets the initial NoNetwork state and is
            // read again on every canRun evaluation.
            deviceConnectivity.Refresh(false);
            if (!deviceConnectivity.HasConnectedNics)
            {
                RunCommandState = RunCommandState.NoNetwork;
            }

            // Re-evaluated whenever host or port changes. The explicit empty check is needed
            // because RegularExpressionAttribute accepts an empty string. TryValidateObject with
            // validateAllProperties true runs the regex and Range attributes.
            var canRun = this.WhenAnyValue(x => x.HostnameOrIpAddress, x => x.Port, (_, _) =>
            {
                return deviceConnectivity.HasConnectedNics &&
                       !string.IsNullOrEmpty(HostnameOrIpAddress) &&
                       Validator.TryValidateObject(this, new ValidationContext(this), new List<ValidationResult>(), true);
            });
            
            // canRun disables the command while the input is invalid; exceptions from RunAsync
            // reach OnError, which logs them and sets RunCommandState to Pending.
            RunCommand = ReactiveCommand.CreateFromTask(RunAsync, canRun);
            RunCommand.ThrownExceptions.Subscribe(OnError("Failed to run remote host test"));

            SelectTestItemCommand = ReactiveCommand.Create<RemoteHostTestItem>(SelectTestItem);
            SelectTestItemCommand.ThrownExceptions.Subscribe(OnError("Failed to load test result details"));
        }


        private async Task RunAsync()
        {
            // Clears previous results before awaiting, so checks from an earlier run are not shown
            // alongside the new one.
            RunCommandState = RunCommandState.Running;
            HostCheck = null;
            PortCheck = null;
            SelectedTestItem = null;

            // canRun only enables the command for Port in 1–65535, so the cast fits; fractions
            // truncate, e.g. 443.9 becomes 443.
            var port = (ushort)Port;

            HostConnectivityStatus hostConnectivityStatus;
            bool checkForNameResolution;

            // Literal IP addresses skip DNS, so HostCheck stays null for them; anything else goes
            // through name resolution.
            if (!IPAddress.TryParse(HostnameOrIpAddress, out var ip))
            {
                hostConnectivityStatus = await _hostConnectivity.AttemptHostReachability(HostnameOrIpAddress, port);
                checkForNameResolution = true;
            }
            else
            {
                hostConnectivityStatus = await _hostConnectivity.AttemptIpAddressReachability(ip, port);
                checkForNameResolution = false;
            }

            // A DNS failure sets only HostCheck; PortCheck stays null.
            if (hostConnectivityStatus is HostConnectivityStatus.DnsLookupFailure dnsFailure)
            {
                HostCheck = new StatusItemViewModel
                {
                    Status = TestItemStatus.Error,
                    StatusItemText = "DNS resolution failed.",
                    DetailItems =
                    [
                        $"Could not resolve IP Address for {HostnameOrIpAddress}.",
                        dnsFailure.Reason
                    ]
                };
            }
            else if (hostConnectivityStatus is HostConnectivityStatus.PortConnectionFailure portFailure)
            {
                // On a port failure a hostname run still reports DNS success, showing the address
                // it resolved to.
                if (checkForNameResolution)
                {
                    HostCheck = new StatusItemViewModel
                    {
                        Status = TestItemStatus.Success,
                        StatusItemText = "DNS resolution succeeded.",
                        DetailItems =
                        [
                            $"{HostnameOrIpAddress} resolves to {portFailure.Address}."
                        ]
                    };
                }

                PortCheck = new StatusItemViewModel
                {
                    Status = TestItemStatus.Error,
                    StatusItemText = "Port reachability check failed.",
                    DetailItems =
                    [
                        $"Unable to connect to port {Port}.",
                        portFailure.Reason
                    ]
                };
            }
            else if (hostConnectivityStatus is HostConnectivityStatus.HostConnectivityOk hostSuccess)
            {
                if (checkForNameResolution)
                {
                    HostCheck = new StatusItemViewModel
                    {
                        Status = TestItemStatus.Success,
                        StatusItemText = "DNS resolution succeeded.",
                        DetailItems =
                        [
                            $"{HostnameOrIpAddress} resolves to {hostSuccess.Address}."
                        ]
                    };
                }

                PortCheck = new StatusItemViewModel
                {
                    Status = TestItemStatus.Success,
                    StatusItemText = "Port reachability check succeeded.",
                    DetailItems =
                    [
                        $"Successfully connected to port {Port}."
                    ]
                };
            }

            // Also reached when the status matches none of the three cases, which leaves both
            // checks null.
            RunCommandState = RunCommandState.Completed;
        }

        /// <summary>
        /// Toggles the selection: choosing the key that is already selected clears it to None.
        /// Otherwise the matching check's view model, which may be null, is shown.
        /// </summary>
        private void SelectTestItem(RemoteHostTestItem testItem)
        {
            SelectedTestItem = SelectedTestItem?.Key == testItem
                ? SelectedTestItem<RemoteHostTestItem>.None
                : testItem switch
                {
                    RemoteHostTestItem.Hostname => SelectedTestItem<RemoteHostTestItem>.From(testItem, HostCheck),
                    RemoteHostTestItem.Port => SelectedTestItem<RemoteHostTestItem>.From(testItem, PortCheck),
                    _ => SelectedTestItem<RemoteHostTestItem>.None
                };
        }
    }
}
