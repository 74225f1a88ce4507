// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.DataAbstraction;

public interface ILanguageBranchRepository
{
    IList<LanguageBranch> ListEnabled();
    IList<LanguageBranch> ListAll();
    LanguageBranch? Load(string languageID);
}
