/*
 * Turns a DeviceConnectivity's TaskStatusChanged events into two bindable properties: each event
 * sets TaskName to a label for its BackgroundTask and TaskStatus to its percentage.
 */
using Highway.Common.NetworkState;
using Highway.Common.SystemReaders;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Reactive.Linq;

namespace Highway.Desktop.Views;

public class TaskProgressVm : ReactiveObject
{
	[Reactive]
    public double TaskStatus { get; set; }

    [Reactive]
    public string TaskName { get; set; }= "";
    
    

    public TaskProgressVm(DeviceConnectivity deviceConnectivity)
    {
           
        // The subscription is not kept. It stays attached for as long as deviceConnectivity holds
        // the handler, and the properties are set on whichever thread raises the event.
        Observable.FromEventPattern<ProgressEventArgs>(
                handler => deviceConnectivity.TaskStatusChanged += handler,
                handler => deviceConnectivity.TaskStatusChanged -= handler)
	        .Do(pattern =>
	        {
		        // A BackgroundTask outside these four arms makes the switch throw
		        // SwitchExpressionException inside the event handler.
		        TaskName = pattern.EventArgs.BackgroundTask switch{
			        BackgroundTask.ScanNetwork => "Scanning IP addresses...",
			        BackgroundTask.CheckWan => "Checking internet connectivity...",
			        BackgroundTask.CheckEmailServices => "Checking email services...",
			        BackgroundTask.CheckFilter => "Checking web filtering..."
		        };
		        TaskStatus = pattern.EventArgs.PercentComplete;
	        })
                .Subscribe();
    }
}
