// Part of the CMS stand-in (EPiServer.*): the admin view of the scheduler (list jobs, run one at once).
using EPiServer.Shell.Security;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace EPiServer.Scheduler;

public static class SchedulerEndpointRouteBuilderExtensions
{
    /// <summary>
    /// GET /EPiServer/Scheduler/Jobs lists the jobs; POST /EPiServer/Scheduler/Jobs/{id}/Run runs
    /// the job (by GUID or type name) now and answers with its result message. Admins only.
    /// </summary>
    public static IEndpointRouteBuilder MapScheduledJobs(this IEndpointRouteBuilder endpoints)
    {
        var group = endpoints.MapGroup("/EPiServer/Scheduler/Jobs")
            .RequireAuthorization(policy => policy.RequireRole(UIRoles.CmsAdmins, UIRoles.WebAdmins, "Administrators"));
        group.MapGet("", (ScheduledJobRegistry registry) => Results.Ok(registry.List().Select(j => new
        {
            j.Id,
            j.Name,
            Type = j.JobType.FullName,
            j.NextExecution,
            j.LastExecution,
            j.LastSucceeded,
            j.LastMessage,
            j.IsRunning,
        })));
        group.MapPost("{id}/Run", async (string id, ScheduledJobRegistry registry, ScheduledJobExecutor executor, CancellationToken cancellationToken) =>
        {
            var job = registry.Get(id);
            if (job == null)
            {
                return Results.NotFound();
            }

            var message = await executor.RunAsync(job, cancellationToken);
            return message == null
                ? Results.Conflict(new { job.Id, Message = "The job is already running." })
                : Results.Ok(new { job.Id, job.LastSucceeded, Message = message });
        });
        return endpoints;
    }
}
