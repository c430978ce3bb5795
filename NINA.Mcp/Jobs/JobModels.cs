using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace NINA.Mcp.Jobs
{
    /// <summary>
    /// Success may carry a message; Fail requires one.
    /// </summary>
    public sealed record JobOutcome(bool Success, string? Message = null, object? Data = null)
    {
        public static JobOutcome Ok(string? message = null, object? data = null) => new(true, message, data);
        public static JobOutcome Fail(string message, object? data = null) => new(false, message, data);
    }

    public sealed record JobInfo(
        string Id,
        string Kind,
        string Description,
        string Resource,
        JobState State,
        DateTimeOffset StartedAt,
        DateTimeOffset? FinishedAt,
        JobOutcome? Outcome)
    {
        /// <summary>
        /// This sits outside the positional parameters, so it is set with an initializer or a with
        /// expression.
        /// </summary>
        public bool CancelRequested { get; init; }
    }

    public sealed record JobCancelResult(int Requested, IReadOnlyList<string> Errors);

    /// <summary>
    /// Thrown when a resource is already held by another job or operation.
    /// </summary>
    public sealed class JobConflictException : Exception
    {
        /// <summary>
        /// Leaves Fenced false. The message points the caller at cancel_job, so it must stay in
        /// step with that tool's name.
        /// </summary>
        public JobConflictException(string resource, JobInfo runningJob)
            : base($"The {resource} is busy with job {runningJob.Id} ({runningJob.Description}). " +
                   "Wait for it, or cancel it with cancel_job.")
        {
            Resource = resource;
            RunningJob = runningJob;
        }

        /// <summary>
        /// Conflict with an operation that is not a job; there is no job to wait on.
        /// </summary>
        public JobConflictException(string resource, string operation)
            : this(resource, operation, false)
        {
        }

        /// <summary>
        /// Conflict with an operation that is not a job. A fenced conflict refuses hardware tools
        /// until the operation has ended.
        /// </summary>
        public JobConflictException(string resource, string operation, bool fenced)
            : base(fenced
                ? $"The {resource} is held while {operation}: MCP hardware tools are refused until that has ended (see list_jobs). Do not retry unless the user asks."
                : $"The {resource} is in use by {operation}. Retry when it has ended.")
        {
            // RunningJob stays null here, since the holder is not a job.
            Resource = resource;
            Fenced = fenced;
        }

        public string Resource { get; }

        /// <summary>
        /// The job holding the resource; null when the holder is not a job.
        /// </summary>
        public JobInfo? RunningJob { get; }

        /// <summary>
        /// True only when built with fenced set; it is always false when RunningJob is set.
        /// </summary>
        public bool Fenced { get; }
    }
}
