/*
 * Writes a message to a temporary pickup folder as an .eml file, rewrites its sender line as an
 * unsent marker, and opens the file with the program the system associates with .eml.
 */
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace Highway.Desktop.Utilities;

/// <summary>
/// Opens a message as an unsent draft in the user's mail program, for the pages' Email report.
/// </summary>
public static class EmailDraft
{
    public static void Open(MailMessage mailMessage)
    {
        var networkScannerDirectory = Path.Combine(Path.GetTempPath(), "Highway Network Scanner/Email");
        Directory.CreateDirectory(networkScannerDirectory);

        using var smtpClient = new SmtpClient();
        smtpClient.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
        smtpClient.PickupDirectoryLocation = networkScannerDirectory;
        smtpClient.Send(mailMessage);

        // The pickup folder names the file itself, so the newest .eml there is taken as the one
        // just written; if none is found, nothing is opened.
        var filePath = new DirectoryInfo(networkScannerDirectory)
            .GetFiles("*.eml")
            .OrderByDescending(x => x.CreationTime)
            .FirstOrDefault()
            ?.FullName;

        if (filePath is null)
            return;

        var emlContent = File.ReadAllText(filePath);
        // Replacing the From header with X-Unsent: 1 makes mail programs that honour that header
        // open the file as an editable draft.
        emlContent = Regex.Replace(emlContent, "From: .*?\r\n", "X-Unsent: 1\r\n");

        using (var fs = File.Open(filePath, FileMode.Create))
        using (var bw = new BinaryWriter(fs))
        {
            bw.Write(System.Text.Encoding.UTF8.GetBytes(emlContent));
        }

        Launch(filePath);
    }

    private static void Launch(string targetUrl)
    {
        var processStartInfo = new System.Diagnostics.ProcessStartInfo(targetUrl)
        {
            UseShellExecute = true
        };
        using (System.Diagnostics.Process.Start(processStartInfo))
        {
        }
    }
}
