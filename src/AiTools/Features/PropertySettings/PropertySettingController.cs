/*
 * Routes list, create, update and delete requests for property settings straight to the property
 * setting service, then turns each service response into an HTTP result through the shared
 * ToActionResult extension. A property setting records which content-type field feeds which other
 * field. Validation, lookups and not-found errors all happen in the service, so the controller
 * holds no logic of its own.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Controllers;
using Dorvatix.CMS.AiAssistant.Extensions;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.PropertySettings;

public class PropertySettingController : AiToolsApiControllerBase
{
    readonly IPropertySettingService _service;

    public PropertySettingController(IPropertySettingService service)
    {
        _service = service;
    }

    [HttpGet]
    public async Task<ActionResult<ListPropertySettingsResponse>> List()
    {
        ListResponse<PropertySettingModel> response = await _service.ListAsync();
        return response.ToActionResult(this);
    }

    [HttpPost]
    public async Task<ActionResult<CreatePropertySettingResponse>> Create([FromBody] CreatePropertySettingInput input)
    {
        ResultDataResponse<PropertySettingModel> response = await _service.CreateAsync(input);
        return response.ToActionResult(this);
    }

    [HttpPut("{id}")]
    [AiToolsValidateInput]
    public async Task<ActionResult<UpdatePropertySettingResponse>> Update(Guid id, [FromBody] UpdatePropertySettingInput input)
    {
        // The id comes from the route, not the body. Id is JsonIgnore on the input, so it has to
        // be copied in here before the service validates and updates.
        input.Id = id;

        ResultDataResponse<PropertySettingModel> response = await _service.UpdateAsync(input);
        return response.ToActionResult(this);
    }

    [HttpDelete("{id}")]
    public async Task<ActionResult<DeletePropertySettingResponse>> Delete(Guid id)
    {
        ResultDataResponse<Guid> response = await _service.DeleteAsync(id);
        return response.ToActionResult(this);
    }
}
