// Stand-in for the maker's licensing client (Dorvatix.Licensing, not served here). It stands for a
// licence server that always refuses: every licence it is asked for is invalid.
namespace Dorvatix.Licensing;

public class LicenseService
{
    public const string RefusalMessage = "The licence server refused the licence.";

    /// <summary>Asks the licence server for the licence of an API key.</summary>
    public Task<LicenseResponse> GetLicenseAsync(string? apiKey)
        => Task.FromResult(new LicenseResponse { IsValid = false, ErrorMessage = RefusalMessage });

    /// <summary>Asks the licence server to replace one rule of the licence of an API key.</summary>
    public Task<UpdateRuleResponse> UpdateRuleAsync(string? apiKey, string ruleName, object payload, bool test)
        => Task.FromResult(new UpdateRuleResponse { IsValid = false, ErrorMessage = RefusalMessage });
}
