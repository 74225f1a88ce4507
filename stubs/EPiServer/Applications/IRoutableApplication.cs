// Part of the CMS stand-in (EPiServer.*): an application with pages served on its own hosts.
using System.Globalization;
using EPiServer.Core;

namespace EPiServer.Applications;

public interface IRoutableApplication
{
    /// <summary>The start page.</summary>
    ContentReference EntryPoint { get; }

    Uri Url { get; }

    IEnumerable<ApplicationHost> GetHosts();

    /// <summary>The primary host for the culture; null when there is none.</summary>
    ApplicationHost GetPrimaryHost(CultureInfo culture);
}
