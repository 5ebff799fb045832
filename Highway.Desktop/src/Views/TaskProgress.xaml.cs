/*
 * Code-behind for a ReactiveUI MAUI content view whose view model type is TaskProgressVm; the
 * constructor only loads the layout defined in XAML through InitializeComponent.
 */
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

