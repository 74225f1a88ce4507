/*
 * Lists, reads, creates, updates and deletes additional AI contexts. Names must be unique; a
 * clash raises a ValidationException and an unknown id an EntityNotFoundException, both with
 * localized messages. Every write drops the loader's cache so the next prompt sees the change.
 */
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.AiTools.Exceptions;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.AdditionalContexts;

internal class AdditionalContextService(
    IAdditionalContextRepository repository,
    IAdditionalContextLoader loader,
    ILocalizationService localizationService) : IAdditionalContextService
{
    /// <summary>
    /// Reads all rows straight from the repository rather than the loader's cache, so the list
    /// includes disabled contexts. Sorting is by SortOrder, then Name ignoring case: (1,"b"),
    /// (1,"A"), (0,"z") gives z, A, b.
    /// </summary>
    public async Task<ListAdditionalContextResponse> ListAsync(string aiInstruction = null)
    {
        IEnumerable<AdditionalContextModel> contexts = (await repository.GetAllAsync())
            .Select(AdditionalContextLoader.ToModel)
            .OrderBy(x => x.SortOrder)
            .ThenBy(x => x.Name, StringComparer.OrdinalIgnoreCase);

        // Filtering happens after sorting and works on the split instruction list, so "meta title"
        // matches a stored "Meta Title,Alt Text".
        if (!string.IsNullOrEmpty(aiInstruction))
        {
            contexts = contexts.Where(x => x.AiInstructions.Contains(aiInstruction, StringComparer.OrdinalIgnoreCase));
        }

        return new ListAdditionalContextResponse { Data = contexts.ToList() };
    }

    public async Task<GetAdditionalContextResponse> GetAsync(Guid id)
    {
        AdditionalContext entity = await GetEntityAsync(id);
        return new GetAdditionalContextResponse { Data = AdditionalContextLoader.ToModel(entity) };
    }

    public async Task<CreateAdditionalContextResponse> CreateAsync(CreateAdditionalContextRequest request)
    {
        // The check trims the name, as the insert does, so " News " clashes with an existing
        // "News".
        await EnsureNameIsFreeAsync(request.Name);

        // The entity stores instructions as one string. JoinAiInstructions trims, drops blanks and
        // drops case-insensitive duplicates, so [" Meta Title", "", "meta title"] becomes "Meta
        // Title". Only Name is trimmed; Content is kept as sent.
        var entity = new AdditionalContext
        {
            Name = request.Name.Trim(),
            Content = request.Content,
            AiInstructions = AdditionalContextLoader.JoinAiInstructions(request.AiInstructions),
            SortOrder = request.SortOrder,
            IsDisabled = request.IsDisabled,
        };

        Guid id = await repository.InsertAsync(entity, true);
        // The cache is dropped before the read-back, so the next GetByAiInstructionAsync reloads
        // every context from the repository.
        loader.RemoveCache(id);

        // The row is read back so the response holds what was stored. If the new id cannot be
        // found, the call throws with the created-failed message after the insert.
        entity = await repository.GetByIdAsync(id)
            ?? throw new EntityNotFoundException(Translate(() => LocalizationResources.AdditionalContext.AdditionalContextCreatedFail));
        return new CreateAdditionalContextResponse { Data = AdditionalContextLoader.ToModel(entity) };
    }

    public async Task<UpdateAdditionalContextResponse> UpdateAsync(UpdateAdditionalContextRequest request)
    {
        // Existence is checked first, so an unknown id gives the not-found message rather than a
        // name clash.
        await GetEntityAsync(request.Id);
        // The id is passed along so the name check can tell this row from the others; on create no
        // id is given.
        await EnsureNameIsFreeAsync(request.Name, request.Id);

        // Every field is written on each update, keyed by the entity's property names via nameof.
        // A request with an empty AiInstructions list therefore stores an empty string.
        Dictionary<string, object?> values = new()
        {
            { nameof(AdditionalContext.Name), request.Name.Trim() },
            { nameof(AdditionalContext.Content), request.Content },
            { nameof(AdditionalContext.AiInstructions), AdditionalContextLoader.JoinAiInstructions(request.AiInstructions) },
            { nameof(AdditionalContext.SortOrder), request.SortOrder },
            { nameof(AdditionalContext.IsDisabled), request.IsDisabled },
        };
        await repository.UpdateByIdAsync(request.Id, values);
        loader.RemoveCache(request.Id);

        AdditionalContext entity = await repository.GetByIdAsync(request.Id)
            ?? throw new EntityNotFoundException(Translate(() => LocalizationResources.AdditionalContext.AdditionalContextUpdatedFail));
        return new UpdateAdditionalContextResponse { Data = AdditionalContextLoader.ToModel(entity) };
    }

    public async Task<DeleteAdditionalContextResponse> DeleteAsync(Guid id)
    {
        // Delete also checks existence first, so deleting an unknown id throws instead of
        // answering with that id.
        await GetEntityAsync(id);
        await repository.DeleteByIdAsync(id);
        loader.RemoveCache(id);

        return new DeleteAdditionalContextResponse { Data = id };
    }

    private async Task<AdditionalContext> GetEntityAsync(Guid id)
        => await repository.GetByIdAsync(id)
           ?? throw new EntityNotFoundException(Translate(() => LocalizationResources.AdditionalContext.AdditionalContextNotFound));

    /// <summary>
    /// When the trimmed name is taken, this throws a ValidationException, which
    /// AiToolsHandleException answers with 400. The id is null on create.
    /// </summary>
    private async Task EnsureNameIsFreeAsync(string name, Guid? id = null)
    {
        if (await repository.AnyNameAsync(name.Trim(), id))
        {
            throw new ValidationException(Translate(() => LocalizationResources.AdditionalContext.AdditionalContextNameIsExisted));
        }
    }

    /// <summary>
    /// A missing translation becomes an empty exception message rather than null.
    /// </summary>
    private string Translate(System.Linq.Expressions.Expression<Func<string>> resource)
        => localizationService.Translate(resource) ?? string.Empty;
}
