using System.Reactive;
using FluentAvalonia.UI.Controls;
using ReactiveUI;

namespace Highway.Desktop.Utilities;

/// <summary>
/// A message for the main window's info bar; the answer is whether its action button was pressed.
/// </summary>
public record InfoBarMsg(string Title, string Message, string ActionButtonText, FAInfoBarSeverity Severity);

/// <summary>
/// What view models ask of the main window. The handlers run on the UI thread, whichever thread
/// asks.
/// </summary>
public static class Interactions
{
    public static Interaction<Exception, Unit> Errors { get; } = new(RxApp.MainThreadScheduler);

    public static Interaction<InfoBarMsg, bool> InfoBarMsg { get; } = new(RxApp.MainThreadScheduler);
}
