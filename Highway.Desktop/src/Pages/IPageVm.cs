/*
 * Page view models expose run and email-report commands; the email-report button is hidden by
 * default.
 */
using System.Reactive;
using ReactiveUI;

namespace Highway.Desktop.Pages;

public interface IPageVm
{
    public ReactiveCommand<Unit, Unit> RunCommand { get; }
    public ReactiveCommand<Unit, Unit> EmailReportCommand { get; }

    public bool ShowEmailReportButton => false;
}
