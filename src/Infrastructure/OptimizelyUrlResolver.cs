using EPiServer.Web;
using Microsoft.Extensions.Options;

namespace Dorvatix.CMS.AiAssistant.Infrastructure;

/// <summary>
/// Builds the editor address once from UIOptions.EditUrl and reuses the same instance afterwards.
/// The tilde is trimmed from both ends, so "~/cms/" becomes "/cms/". Later changes to the options
/// are not picked up.
/// </summary>
internal class OptimizelyUrlResolver : IOptimizelyUrlResolver
{
    private readonly IOptions<UIOptions> _uiOptions;
    private OptimizelyUrl _optimizelyUrl;

    public OptimizelyUrlResolver(IOptions<UIOptions> uiOptions)
    {
        _uiOptions = uiOptions;
    }

    public OptimizelyUrl Resolve()
    {
        if (_optimizelyUrl is null)
        {
            _optimizelyUrl = new OptimizelyUrl
            {
                EditUrl = _uiOptions.Value
                    .EditUrl.ToString()
                    .Trim('~')
            };
        }

        return _optimizelyUrl;
    }
}
