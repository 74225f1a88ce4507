/*
 * Declares create, read, update, delete and list operations for additional context records; each
 * is asynchronous, returns its own response type, and single records are addressed by Guid.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Pages;
using System;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.AdditionalContexts;

public interface IAdditionalContextService
{
    Task<ListAdditionalContextResponse> ListAsync(string aiInstruction = null);
    Task<GetAdditionalContextResponse> GetAsync(Guid id);
    Task<CreateAdditionalContextResponse> CreateAsync(CreateAdditionalContextRequest request);
    Task<UpdateAdditionalContextResponse> UpdateAsync(UpdateAdditionalContextRequest request);
    Task<DeleteAdditionalContextResponse> DeleteAsync(Guid id);
}
