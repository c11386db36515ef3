using DraleDex.Controller.Helpers;
using DraleDex.Controller.Models;

namespace DraleDex.Tests.Controller;

public class RenderGuardTests
{
    [Fact]
    public void PositionRender_PublishesOnlyWhileItIsTheLatestForTheSameField()
    {
        var generation = new PositionRenderGeneration();
        var field = new CurrentApplication();

        var first = generation.Begin(field);
        var second = generation.Begin(field);
        Assert.False(generation.IsCurrent(first, field));
        Assert.True(generation.IsCurrent(second, field));

        Assert.False(generation.IsCurrent(second, new CurrentApplication()));

        generation.Invalidate();
        Assert.False(generation.IsCurrent(second, field));
    }

    [Fact]
    public void TextCheckLease_KeepsTheCheckInProgressUntilEveryLeaseIsClosed_OnceEach()
    {
        var state = new ControllerWorkState();
        var first = state.BeginTextCheck();
        var second = state.BeginTextCheck();

        first.Dispose();
        first.Dispose();
        Assert.True(state.IsTextCheckInProgress);

        second.Dispose();
        Assert.False(state.IsTextCheckInProgress);
    }

    [Fact]
    public void PositionRefresh_IsClaimedOncePerGeneration_AndAStaleOneCannotClearANewerOne()
    {
        var state = new ControllerWorkState();
        state.MarkPositionRefreshPending();
        var newer = state.MarkPositionRefreshPending();

        Assert.True(state.TryClaimPendingPositionRefresh(out var claimed));
        Assert.Equal(newer, claimed);
        Assert.False(state.TryClaimPendingPositionRefresh(out _));

        var latest = state.MarkPositionRefreshPending();
        Assert.True(state.HasPositionRefreshAfter(claimed));
        state.ClearPositionRefresh(claimed);
        Assert.True(state.IsPositionRefreshPending);

        state.ClearPositionRefresh(latest);
        Assert.False(state.IsPositionRefreshPending);
    }
}
