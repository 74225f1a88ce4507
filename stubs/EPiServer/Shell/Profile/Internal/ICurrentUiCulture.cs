// Part of the CMS stand-in (EPiServer.*): the edit-UI language a user chose.
using System.Globalization;

namespace EPiServer.Shell.Profile.Internal;

public interface ICurrentUiCulture
{
    CultureInfo Get(string userName);
}
