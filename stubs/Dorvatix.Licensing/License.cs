// Stand-in for the maker's licensing client (Dorvatix.Licensing): a licence, its features and the
// users it covers.
namespace Dorvatix.Licensing;

public class License
{
    public List<string> Features { get; set; } = [];

    public List<string> AuthorizedEmails { get; set; } = [];
}
