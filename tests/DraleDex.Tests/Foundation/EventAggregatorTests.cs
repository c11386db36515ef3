using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;

namespace DraleDex.Tests.Foundation;

public class EventAggregatorTests
{
    [Fact]
    public void Publish_ReachesSubscribersOfThatEventTypeOnly()
    {
        var aggregator = new EventAggregatorImpl();
        var picky = new List<bool>();
        var logins = 0;
        aggregator.Subscribe<PickyModeChangedEvent>(e => picky.Add(e.PickyModeEnabled));
        aggregator.Subscribe<LoginUserChangedEvent>(_ => logins++);

        aggregator.Publish(new PickyModeChangedEvent(true));

        Assert.Equal([true], picky);
        Assert.Equal(0, logins);
    }

    [Fact]
    public void RetainedEvent_IsReplayedToLaterSubscriberWithCurrentState()
    {
        var aggregator = new EventAggregatorImpl();
        aggregator.PublishAndRetain(new PickyModeChangedEvent(true));
        aggregator.Publish(new PickyModeChangedEvent(false));

        bool? received = null;
        aggregator.SubscribeWithCurrentState<PickyModeChangedEvent>(e => received = e.PickyModeEnabled);

        Assert.True(received);
        Assert.True(aggregator.GetLastEvent<PickyModeChangedEvent>()!.PickyModeEnabled);
    }

    [Fact]
    public void ThrowingHandler_DoesNotStopTheOthers()
    {
        var aggregator = new EventAggregatorImpl();
        var reached = false;
        aggregator.Subscribe<PickyModeChangedEvent>(_ => throw new InvalidOperationException());
        aggregator.Subscribe<PickyModeChangedEvent>(_ => reached = true);

        aggregator.Publish(new PickyModeChangedEvent(true));

        Assert.True(reached);
    }
}
