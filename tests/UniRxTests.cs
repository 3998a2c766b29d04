using System;
using UniRx;
using UnityEngine;
using Xunit;

[Collection("EngineLoop")]
public class UniRxTests
{
    [Fact]
    public void TimerFiresOnTheFrameItsSimulatedTimeIsReached()
    {
        EngineLoop.Reset();
        bool fired = false;
        Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ => fired = true);

        EngineLoop.RunFrames(29);
        Assert.False(fired);
        EngineLoop.RunFrames(1);
        Assert.True(fired);
    }

    [Fact]
    public void AddToDisposesWhenTheObjectIsDestroyed()
    {
        EngineLoop.Reset();
        var holder = new GameObject("holder");
        int ticks = 0;
        Observable.EveryUpdate().Subscribe(_ => ticks++).AddTo(holder);
        EngineLoop.RunFrames(3);
        Assert.Equal(3, ticks);

        UnityEngine.Object.Destroy(holder);
        EngineLoop.RunFrames(1);
        int atDestroy = ticks;
        EngineLoop.RunFrames(5);
        Assert.Equal(atDestroy, ticks);
    }
}
