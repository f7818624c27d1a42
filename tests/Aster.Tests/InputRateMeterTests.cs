/*
 * Tests of the input-rate meter's one-second window.
 */
using Aster.Core;

namespace Aster.Tests;

public sealed class InputRateMeterTests
{
    [Fact]
    public void CountsTheReportsOfTheLastSecond()
    {
        var meter = new InputRateMeter();
        meter.Record(0.0);
        meter.Record(0.5);
        meter.Record(0.9);

        // At 1.2 the report at 0.0 lies more than a second back, which leaves 0.5 and 0.9 in the
        // count.
        Assert.Equal(new InputRateSnapshot(2, true, 2), meter.Snapshot(1.2));
    }

    [Fact]
    public void IsNotReadyBeforeOneSecondAndRefusesTimeGoingBack()
    {
        var meter = new InputRateMeter();
        meter.Record(0.0);
        meter.Record(0.5);

        Assert.Equal(new InputRateSnapshot(0, false, 2), meter.Snapshot(0.9));
        // 0.8 is later than the last report at 0.5 but earlier than the 0.9 snapshot, so a
        // snapshot time also sets the floor.
        Assert.Throws<ArgumentOutOfRangeException>(() => meter.Record(0.8));
    }
}
