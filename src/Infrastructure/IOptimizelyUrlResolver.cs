/*
 * Resolves an OptimizelyUrl without taking any arguments.
 */
namespace Dorvatix.CMS.AiAssistant.Infrastructure;

public interface IOptimizelyUrlResolver
{
    OptimizelyUrl Resolve();
}
