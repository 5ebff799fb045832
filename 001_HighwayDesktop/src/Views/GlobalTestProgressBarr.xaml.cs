using Highway.Common.NetworkState;
using Highway.Common.SystemReaders;
using Highway.Desktop.Utilities;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Maui;
using System;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.Maui.Dispatching;

namespace Highway.Desktop.Views;

public partial class TaskProgress : ReactiveContentView<TaskProgressVm>
{
	public TaskProgress()
	{
		InitializeComponent();
	}
}


public class TaskProgressVm
{
	[Reactive]
    public double TaskStatus { get; set; }

    [Reactive]
    public string TaskName { get; set; }= "";
    
    

    public TaskProgressVm(DeviceConnectivity deviceConnectivity)
    {
           
        Observable.FromEventPattern<ProgressEventArgs>(
                handler => deviceConnectivity.TaskStatusChanged += handler,
                handler => deviceConnectivity.TaskStatusChanged -= handler)
	        .Do(pattern =>
	        {
		        // Every BackgroundTask value needs an arm here; any other value throws
		        // SwitchExpressionException inside Do, and Subscribe has no error handler.
		        TaskName = pattern.EventArgs.BackgroundTask switch{
			        BackgroundTask.ARPTableScanner => "Scanning IP addresses...",
			        BackgroundTask.PingHostList => "Resolving host names...",
			        BackgroundTask.InternetConnectivity => "Checking internet connectivity...",
			        BackgroundTask.EmailTester => "Checking email services...",
			        BackgroundTask.WebFilterTester => "Checking web filtering..."
		        };
		        // The bound ProgressBar reads Progress as a fraction from 0 to 1, and each event
		        // updates both the name and the status.
		        TaskStatus = pattern.EventArgs.PercentComplete;
	        })
                .Subscribe();
    }
}
