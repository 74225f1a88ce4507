/*
 * Derives an application id from the application name and a fixed namespace id through
 * DeterministicGuid.Create.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;

public class ApplicationIdResolver
{
	private static readonly Guid _applicationNamespaceId = new("9286bf87-4f5d-4eec-8cc0-f7bbf157bdf6");

	public static Guid GetApplicationId(string applicationName)
	{
		return DeterministicGuid.Create(_applicationNamespaceId, applicationName);
	}
}
