// Part of the CMS stand-in (EPiServer.*): the applications the CMS serves.
namespace EPiServer.Applications;

public interface IApplicationRepository
{
    Task<IEnumerable<Application>> ListAsync();
}
