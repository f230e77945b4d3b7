/*
 * Checks that ThreadRunner.Retry, allowed two attempts with no delay, returns the result of a
 * later attempt once an earlier one throws, and rethrows the last attempt's exception when every
 * attempt fails.
 */
using System;
using System.Threading.Tasks;
using Xunit;

public class BackendTests : ProgramTest
{
    [Fact]
    public async Task RetryGivesTheAnswerOfALaterAttemptAndRethrowsTheLastFailure()
    {
        var calls = 0;
        var answer = await ThreadRunner.Retry(() =>
        {
            calls++;
            if (calls == 1)
                throw new InvalidOperationException("first");
            return Task.FromResult(calls);
        }, 2, TimeSpan.Zero);
        Assert.Equal(2, answer);

        calls = 0;
        var e = await Assert.ThrowsAsync<InvalidOperationException>(() => ThreadRunner.Retry(new Func<Task<int>>(() =>
        {
            calls++;
            throw new InvalidOperationException("attempt " + calls);
        }), 2, TimeSpan.Zero));
        // With calls reset to 0 at the start, the message "attempt 2" shows that the second
        // attempt's exception, not the first, is the one rethrown.
        Assert.Equal("attempt 2", e.Message);
    }
}
