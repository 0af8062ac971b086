/*
 * Keeps an event that open pages subscribe to. NotifyCompetitionChangedAsync starts every
 * subscribed handler without awaiting it and returns at once. Each handler's exception is logged
 * as a warning, so one failing page affects neither the others nor the caller.
 */
using Microsoft.Extensions.Logging;

namespace CompetitionManager.Notifications;

/// <summary>
/// Tells open pages that server-side data changed after a connection was made.
/// </summary>
public sealed class CompetitionNotifier
{
    private readonly ILogger<CompetitionNotifier> logger;

    public CompetitionNotifier(ILogger<CompetitionNotifier> logger)
    {
        this.logger = logger;
    }

    public event Func<Task>? CompetitionChanged;

    public Task NotifyCompetitionChangedAsync()
    {
        // Copying the delegate first means subscriptions changing during the loop do not affect
        // this round.
        var handlers = CompetitionChanged;
        if (handlers is null)
        {
            return Task.CompletedTask;
        }

        foreach (Func<Task> handler in handlers.GetInvocationList())
        {
            // Not awaited, so the returned task completes before any handler finishes.
            _ = InvokeAsync(handler);
        }

        return Task.CompletedTask;
    }

    private async Task InvokeAsync(Func<Task> handler)
    {
        try
        {
            await handler();
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "A live-update subscriber failed.");
        }
    }
}
