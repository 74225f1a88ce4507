// Part of the CMS stand-in (EPiServer.* is not served here): the languages of the content file.
using EPiServer.DataAbstraction;

namespace EPiServer.StandIn;

public class LanguageBranchRepository(ContentStore store) : ILanguageBranchRepository
{
    public IList<LanguageBranch> ListEnabled() => store.Languages.Where(l => l.Enabled).ToList();

    public IList<LanguageBranch> ListAll() => store.Languages.ToList();

    public LanguageBranch? Load(string languageID)
        => store.Languages.FirstOrDefault(l => string.Equals(l.LanguageID, languageID, StringComparison.OrdinalIgnoreCase));
}
