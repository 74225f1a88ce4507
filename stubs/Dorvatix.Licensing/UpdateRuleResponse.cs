// Stand-in for the maker's licensing client (Dorvatix.Licensing): the answer to a rule update.
namespace Dorvatix.Licensing;

public class UpdateRuleResponse : LicenseResponse;
