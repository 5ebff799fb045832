/*
 * Declares a public class with no members, fields or behavior.
 */
namespace Highway.Desktop.Pages;
public class IpAddressComparer
{
}
