/*
 * Binds the page to the given view model and makes the results grid's first column sort its rows
 * by IP address.
 */
using Avalonia.Controls;
using Highway.Common.Utilities;
using System.Collections;
using System.Net;

namespace Highway.Desktop.Pages;

public partial class NetworkScannerPage : UserControl
{
    public NetworkScannerPage(NetworkScannerPageVm viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;

        ScanResultsGrid.Columns[0].CustomSortComparer = new IpAddressItemComparer();
    }

    private class IpAddressItemComparer : IComparer
    {
        private readonly IComparer<IPAddress> _comparer = IPAddresses.Comparer;

        public int Compare(
            object? x,
            object? y)
        {
            // If either side is null or not a NetworkIpAddressItem, this throws instead of
            // sorting, so every row in the grid must be that type.
            return (x is NetworkIpAddressItem xItem && y is NetworkIpAddressItem yItem)
                ? _comparer.Compare(xItem.IpAddress, yItem.IpAddress)
                : throw new InvalidCastException("Value is not a NetworkIpAddressItem");
        }
    }
}
