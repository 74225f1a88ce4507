// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Globalization;

namespace EPiServer.Core;

public interface ILocalizable
{
    CultureInfo Language { get; set; }
    CultureInfo MasterLanguage { get; set; }
}
