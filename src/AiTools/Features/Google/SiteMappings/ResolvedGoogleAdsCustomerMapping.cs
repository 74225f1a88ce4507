/*
 * Holds the outcome of resolving a Google Ads customer mapping. Instances come only from three
 * factory methods, each of which decides which of the customer and the login customer are present.
 * ValidCustomer carries both, InvalidCustomer keeps only the login customer, and
 * InvalidLoginCustomer carries neither and marks the login customer invalid.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;

internal class ResolvedGoogleAdsCustomerMapping
{
    public bool IsLoginCustomerValid { get; set; }
    public GoogleAdsCustomerHierarchyModel? Customer { get; set; }
    public GoogleAdsCustomerHierarchyModel? LoginCustomer { get; set; }

    public static ResolvedGoogleAdsCustomerMapping ValidCustomer(
        GoogleAdsCustomerHierarchyModel customer, 
        GoogleAdsCustomerHierarchyModel? loginCustomer = null)
    {
        return new ResolvedGoogleAdsCustomerMapping
        {
            IsLoginCustomerValid = true,
            Customer = customer,
            LoginCustomer = loginCustomer
        };
    }

    /// <summary>
    /// Customer stays null here while IsLoginCustomerValid is still true, so a caller tells this
    /// case apart from ValidCustomer by checking Customer.
    /// </summary>
    public static ResolvedGoogleAdsCustomerMapping InvalidCustomer(GoogleAdsCustomerHierarchyModel? loginCustomer = null)
    {
        return new ResolvedGoogleAdsCustomerMapping
        {
            IsLoginCustomerValid = true,
            LoginCustomer = loginCustomer
        };
    }

    public static ResolvedGoogleAdsCustomerMapping InvalidLoginCustomer()
    {
        return new ResolvedGoogleAdsCustomerMapping
        {
            IsLoginCustomerValid = false
        };
    }
}
