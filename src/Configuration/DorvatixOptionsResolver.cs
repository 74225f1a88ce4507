/*
 * Reads the bound DorvatixOptions once at construction and hands that same instance to every caller
 * of Resolve.
 */
using Microsoft.Extensions.Options;

namespace Dorvatix.CMS.AiAssistant.Configuration;

public class DorvatixOptionsResolver
{
    private readonly DorvatixOptions _dorvatixOptions;

    public DorvatixOptionsResolver(IOptions<DorvatixOptions> dorvatixOptions)
    {
        _dorvatixOptions = dorvatixOptions.Value;
    }

    public DorvatixOptions Resolve()
    {
        return _dorvatixOptions;
    }
}
