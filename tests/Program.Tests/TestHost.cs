using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Valvovex.Server;
using Xunit;

// The program's singletons and the frame pump are process-wide, as in Unity: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the program for the tests: the stand-in server on a free port with VALVOVEX_SERVER pointing
/// at it, the main scene loaded by the host's own MainScene, and frames pumped while a job runs.
/// </summary>
public static class TestHost
{
    public static readonly BackendServer Server;

    static TestHost()
    {
        string root = Path.Combine(Path.GetTempPath(), "valvovex-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("VALVOVEX_DATA", Path.Combine(root, "app"));
        Server = BackendServer.Start(0, Path.Combine(root, "server"));
        Server.AiStepSeconds = 0;
        Environment.SetEnvironmentVariable("VALVOVEX_SERVER", Server.BaseUrl);
        // The first page's view, so the first state opens as it does with its prefab there.
        Prefab<InitView>("Page/InitPage/InitPage");
        MainScene.Load();
        FramePump.RunFrame();
    }

    /// <summary>
    /// Runs frames (about one a millisecond) until done() holds; fails the test after the timeout.
    /// </summary>
    public static void RunUntil(Func<bool> done, double timeoutSeconds = 30)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(timeoutSeconds);
        while (!done())
        {
            Assert.True(DateTime.UtcNow < end, "the job did not finish in " + timeoutSeconds + " s");
            FramePump.RunFrame();
            Thread.Sleep(1);
        }
    }

    /// <summary>
    /// Runs frames until the task ends and gives its result, as the program's awaits see it.
    /// </summary>
    public static T Await<T>(Task<T> task)
    {
        RunUntil(() => task.IsCompleted);
        return task.GetAwaiter().GetResult();
    }

    public static void Await(Task task)
    {
        RunUntil(() => task.IsCompleted);
        task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// Hands in, for a Resources path, the object its prefab would give: the view component with its
    /// widget fields filled; CreateView then makes copies of it as Unity does with a prefab.
    /// </summary>
    public static T Prefab<T>(string path) where T : Component
    {
        // Under an inactive holder the template itself never wakes, as a prefab asset does not.
        GameObject holder = new GameObject("prefab " + path);
        holder.SetActive(false);
        GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1), typeof(RectTransform));
        go.transform.SetParent(holder.transform);
        T view = go.AddComponent<T>();
        MainScene.FillWidgets(view);
        Resources.SetPrefab(path, go);
        return view;
    }

    private static readonly System.Reflection.FieldInfo Machine = typeof(MainMono).GetField("stateMachine", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

    /// <summary>
    /// Before each test: the state an earlier test left is disposed as a page change does, every
    /// view and popup closed, and MainMono given a new machine in the first state, as at the start.
    /// </summary>
    public static void Reset()
    {
        RunUntil(() => MainMono.Instance != null);
        // Answers to requests the last test left in flight land first, on the pages it left open.
        DateTime settled = DateTime.UtcNow.AddSeconds(0.2), latest = settled.AddSeconds(5);
        RunUntil(() => DateTime.UtcNow > latest || (DateTime.UtcNow > settled && (NetworkAgentJson.Instance?.taskList.Count ?? 0) == 0));
        // A login page left opening gets its licence answer before it goes.
        LoginView login = UnityEngine.Object.FindObjectOfType<LoginView>();
        RunUntil(() => DateTime.UtcNow > latest || login == null || login.loginBtn.interactable);
        try
        {
            (Machine.GetValue(MainMono.Instance) as StateMachine).nowState?.StateDispose();
        }
        catch (Exception)
        {
            // A page a test built only in part; its canvas is closed below.
        }
        Machine.SetValue(MainMono.Instance, new StateMachine());
        if (MaterialPopup.popup != null)
        {
            MaterialPopup.popup.OnClose();
        }
        HomePage.ClosePopups();
        InitPage.Started();
    }

    /// <summary>
    /// A new account name, so each test has its own user on the server.
    /// </summary>
    public static string NewAccount(string prefix)
    {
        return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
    }
}

/// <summary>
/// Each test starts where TestHost.Reset leaves the program.
/// </summary>
public abstract class ProgramTest
{
    protected ProgramTest()
    {
        TestHost.Reset();
    }
}
