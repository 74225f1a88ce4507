// Stand-in for the maker's licensing client (Dorvatix.Licensing): thrown when the licence says no.
namespace Dorvatix.Licensing;

public class LicenseException(string message) : Exception(message);
