// Stand-in for the maker's licensing client (Dorvatix.Licensing): whether the client talks to the
// licence server's test environment.
namespace Dorvatix.Licensing;

public static class LicenseOptions
{
    public static bool Test { get; set; }
}
