using UnityEngine;
using Xunit;

public class StartupTests
{
    [Fact]
    public void TheMainSceneStartsTheStateMachineInTheInitState()
    {
        TestHost.RunUntil(() => MainMono.Instance != null);
        Assert.IsType<InitState>(MainMono.Instance.currentState);
        Assert.NotNull(UICreator.Instance);
    }
}
