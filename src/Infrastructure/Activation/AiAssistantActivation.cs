/*
 * Decides whether the add-on is on: options must exist, and their Enabled flag counts as on when
 * it is unset.
 */
namespace Dorvatix.CMS.AiAssistant.Infrastructure.Activation;

using System;
using Configuration;
using EPiServer.ServiceLocation;

internal static class AiAssistantActivation
{
    private static bool? registeredDecision;

    public static bool IsEnabledInHost()
    {
        try
        {
            // Options already created in the container take precedence. A missing instance or an
            // unusable locator falls back to the value passed to Register, and to off if Register
            // was never called.
            if (ServiceLocator.Current.TryGetExistingInstance<DorvatixOptions>(out var runtimeOptions))
            {
                return IsEnabled(runtimeOptions);
            }
        }
        catch (Exception)
        {
            // Fall back to the registered decision when the service locator is unavailable.
        }

        return registeredDecision ?? false;
    }

    internal static void Register(bool enabled)
    {
        registeredDecision = enabled;
    }

    internal static void ResetForTests()
    {
        registeredDecision = null;
    }

    public static bool IsEnabled(DorvatixOptions? options) => options is not null && (options.AiAssistantOptions.Enabled ?? true);
}
