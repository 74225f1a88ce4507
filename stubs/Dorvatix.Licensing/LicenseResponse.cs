// Stand-in for the maker's licensing client (Dorvatix.Licensing): the licence server's answer.
namespace Dorvatix.Licensing;

public class LicenseResponse
{
    public bool IsValid { get; set; }

    public string? ErrorMessage { get; set; }

    public License? License { get; set; }
}
