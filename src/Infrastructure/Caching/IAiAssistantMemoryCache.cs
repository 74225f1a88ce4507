/*
 * The add-on's own size-limited memory cache (AiAssistantMemoryCache), kept apart from the host's
 * IMemoryCache.
 */
using Microsoft.Extensions.Caching.Memory;

namespace Dorvatix.CMS.AiAssistant.Infrastructure.Caching;

public interface IAiAssistantMemoryCache : IMemoryCache;
