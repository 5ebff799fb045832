/*
 * Turns one network check result into a display item. The constructor adds the item to a shared
 * list. GetStatus reads the concrete state type to set the status, the name and the icon, and
 * ParseStatus turns that result into a shadow colour and radius. GetDetails then builds the
 * multi-line detail text. The order matters, since ParseStatus reads the ServiceStatus and
 * StatusImageName that GetStatus has just set.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using Highway.Common.NetworkState;
using Highway.Common.SystemReaders.Readers;
using ReactiveUI;
using Color = Microsoft.Maui.Graphics.Color;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace Highway.Desktop;

/// <summary>
/// None is the first member, so it is also the value of ServiceStatus until GetStatus assigns one.
/// </summary>
public enum Status
{
	None,
	Ok,
	Warning,
	Error
};

public class StatusItemViewModel : ReactiveObject
{
	public StatusItemViewModel(INetworkState? networkState, ObservableCollection<StatusItemViewModel> statusList, ServicePair servicePair)
	{
		EmailServicePair = servicePair;
		// With no state the item keeps its defaults and is never added to statusList, so anything
		// reading only the list never sees it.
		if (networkState == null) return;
		statusList.Add(this);
		ParseStatus(GetStatus(networkState));
		GetDetails(networkState);
	}
	

	private ServicePair EmailServicePair { get; }
	
	public Status ServiceStatus { get; private set; }

	public string Status => ServiceStatus.ToString();

	public string Details { get; set; } = "";

	public Color BackgroundColor { get; private set; } = Colors.Transparent;

	public Color FontColor { get; private set; } = Colors.White;

	public string StatusName { get; private set; } = "";

	public string StatusImageName { get; private set; } = "";

	public double ShadowRadius { get; private set; }

	public Color ShadowColor { get; private set; } = Colors.Transparent;

	private void ParseStatus(bool serviceStatus)
	{
		// States that GetStatus gave no image of their own get the unknown icon.
		if (StatusImageName == "") StatusImageName = "unknown.png";
		// A true flag from GetStatus gives a white glow of radius 6 whatever the status. Otherwise
		// Error and Warning glow red or yellow at radius 9, and Ok or None get no shadow.
		ShadowColor = serviceStatus switch{
			true => Colors.White,
			false => 
				ServiceStatus switch{
					Desktop.Status.Error => Colors.Red, 
					Desktop.Status.Warning => Colors.Yellow, 
					_=> Colors.Transparent, 
						  }
		};
		
		ShadowRadius = serviceStatus switch{
						   true => 6,
						   false => ServiceStatus switch{
							   Desktop.Status.Error => 9, 
							   Desktop.Status.Warning => 9, 
							   _=> 0, 
									}
					   };
		
	}
	/// <summary>
	/// Returns true only in two cases: an EmailConnection whose greylist status is NA, which sets
	/// None, and a state type matched by no case below, which leaves ServiceStatus unchanged. Both
	/// cases skip the name and the image.
	/// </summary>
	private bool GetStatus(INetworkState networkState)
	{
		// The switch value itself is unused; each case tests the type of networkState, and the
		// first matching case wins.
		switch (this)
		{
			case var _ when networkState is EmailServiceReader x:
				// An EmailServiceReader gets only a status; its name and image stay empty, so
				// ParseStatus later gives it the unknown icon.
				ServiceStatus = x.EmailServiceDetail.IsWorking switch {true => Desktop.Status.Ok, _ => Desktop.Status.Error};
				break;
			case var _ when networkState is EmailConnection x:
				ServiceStatus = x.GreylistStatus switch{GreylistStatus.Awaiting => Desktop.Status.Warning,
									   GreylistStatus.NA => Desktop.Status.None,
									   _ => Desktop.Status.Ok
								   };
				if (ServiceStatus == Desktop.Status.None) return true;
				StatusName = $"{DataPortText(x)}\n{EmailServicePair.EmailType.GetDescription()}";
				StatusImageName = $"{EmailServicePair.EmailProviderID.GetDescription()}.png"; 
				break;
		case var _ when networkState is InternetConnectionReader x:
				ServiceStatus = x.IsWorking switch {true => Desktop.Status.Ok, _ => Desktop.Status.Error};
				StatusImageName = "cloud_icon.png";
				StatusName = "Test Internet Connection";
				break;
			case var _ when networkState is WebFilterTestReader x:
				// A filter whose IsWorking is false is Error. Otherwise the two block flags set
				// the level: ForeignStatus true with AdultStatus false gives Warning, both true
				// gives Error, and both false gives Ok.
				ServiceStatus =  x.IsWorking switch {
								   var _ when !x.IsWorking => Desktop.Status.Error,
								   var _ when x is { ForeignStatus: false, AdultStatus: false } => Desktop.Status.Ok,
			                       var _ when x is { ForeignStatus: false, AdultStatus: true } => Desktop.Status.Warning,
			                       var _ when x is { ForeignStatus: true, AdultStatus: false }  => Desktop.Status.Warning,
			                       var _ when x is { ForeignStatus: true, AdultStatus: true } => Desktop.Status.Error,
			                       _ => Desktop.Status.Error
						   };
				StatusImageName = "web_filter_icon.png";
				StatusName = "Test Web Filter";
				break;
			default:
				return true;
		}

		return false;
	}

	private void GetDetails(INetworkState networkState)
	{
		switch (this)
		{
			// Email service readers, and any type no case matches, leave Details as the empty
			// string.
			case var _ when networkState is EmailServiceReader:
				break;
			case var _ when networkState is EmailConnection x:
				Details = $"Outbound\nPlain - {YesNo(x.OutPlain)}\nSSL - {YesNo(x.OutSSl)}\n\nInbound\nPlain - {YesNo(x.InPlain)}\nSSL - {YesNo(x.InSSL)}";

				break;
			case var _ when networkState is InternetConnectionReader x:
				Details = $"Internet Connection\n{YesNo(x.IsConnected)}";

				break;
			case var _ when networkState is WebFilterTestReader { IsWorking: true } x:
				Details = $"Web Filter Status" +
				          $"\nAdult Block: {YesNo(x.AdultStatus)}" +
				          $"\nOffshore Block: {YesNo(x.ForeignStatus)}" +
				          $"\nAdult Category: {x.AdultBlockCategoryId}" +
				          $"\nOffshore Category: {x.ForeignBlockCategoryId}";

				break;
			
			case var _ when networkState is WebFilterTestReader { IsWorking: false }:
				Details = "Technical Issue" +
				          "\nVerify Internet Connection" +
				          "\nWeb Filter is NOT working!" +
				          "\nSee AU for details";
				break;
		}
	}

	private static string YesNo(bool value) =>
		value switch { true => "Yes", _ => "No" };
	
	/// <summary>
	/// Inbound flags take priority, and outbound ones are reported only when both inbound flags are
	/// false. For example, InSSL false, InPlain false, OutSSl true and OutPlain false gives "SSL
	/// Out".
	/// </summary>
	private static string DataPortText(EmailConnection connection) =>
		(connection.InSSL, connection.InPlain, connection.OutSSl, connection.OutPlain) switch
		{
			(true, true, _, _) => "SSL/Plain In",
			(true, false, _, _) => "SSL In",
			(false, true, _, _) => "Plain In",
			(_, _, true, true) => "SSL/Plain Out",
			(_, _, true, false) => "SSL Out",
			(_, _, false, true) => "Plain Out",
			_ => "No Port Tested."
		};
}
