/*
 * Runs an asynchronous operation up to maxRetryCount times, waiting delay between failed attempts
 * and rethrowing the last attempt's exception. With a count of 3 there are at most three calls and
 * two waits; with 0 or less nothing runs and a generic exception is thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public class ThreadRunner
{
    public static async Task<T> Retry<T>(Func<Task<T>> action,
        int maxRetryCount, TimeSpan delay)
    {
        var retryCount = 0;
        while (retryCount < maxRetryCount)
        {
            try
            {
                return await action();
            }
            catch (Exception e)
            {
                retryCount++;
                if (retryCount == maxRetryCount)
                    throw e;
            }

            await Task.Delay(delay);
        }

        throw new Exception($"Retry failed after {maxRetryCount} attempts.");
    }

    public static async Task<T[]> Retry<T>(Func<List<Task<T>>> func,
        int maxRetryCount, TimeSpan delay)
    {
        var retryCount = 0;
        while (retryCount < maxRetryCount)
        {
            try
            {
                // func is called again on each attempt, so every retry starts fresh tasks. WhenAll
                // waits for all of them, then throws one of their failures.
                var tasks = func();
                return await Task.WhenAll(tasks);
            }
            catch (Exception e)
            {
                retryCount++;
                if (retryCount == maxRetryCount)
                    throw e;
            }

            await Task.Delay(delay);
        }

        throw new Exception($"Retry failed after {maxRetryCount} attempts.");
    }
}
