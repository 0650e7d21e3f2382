using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.Networking;

// For tests that run the app's code in the test's own process: coroutines run to their end, frames pass in real time,
// and the server replacement runs in-process with "anna" signed in.
static class InProcess
{
    // Runs a coroutine to its end: nested coroutines run in place, asynchronous operations are waited for, and a frame
    // passes where it waits one (for the coroutines it starts).
    public static void Run(IEnumerator routine)
    {
        // The stack holds the chain of nested coroutines. Only the top one is stepped, so a
        // yielded inner coroutine runs to its end before its parent resumes, as Unity runs a
        // yielded IEnumerator.
        Stack<IEnumerator> stack = new Stack<IEnumerator>();
        stack.Push(routine);
        while (stack.Count > 0)
        {
            IEnumerator top = stack.Peek();
            // A finished routine is popped, and its parent steps on in the next pass of the loop
            // with no frame passing in between.
            if (!top.MoveNext())
                stack.Pop();
            else if (top.Current is IEnumerator inner)
                stack.Push(inner);
            else if (top.Current is AsyncOperation op)
                while (!op.isDone)
                    System.Threading.Thread.Sleep(5);
            else
                Player.Frame(0.02f);
        }
    }

    // Frames in real time until done() holds (as network replies come and time-outs count).
    public static void FramesUntil(Func<bool> done)
    {
        // At most 500 frames, 20 ms apart, which is about ten seconds of real time. It returns
        // without failing when the time runs out, so callers assert the outcome themselves.
        for (int i = 0; i < 500 && !done(); i++, System.Threading.Thread.Sleep(20))
            Player.Frame(0.02f);
    }

    // Runs a coroutine as the app does (CommonHelper.RunCoroutine), frame by frame, until it ends.
    public static void RunLive(IEnumerator routine)
    {
        bool end = false;
        CommonHelper.RunCoroutine(routine, () => end = true);
        FramesUntil(() => end);
    }

    // The server replacement in this process on a free port (the product's host sent to it), with "anna" signed in as the
    // current user; given tariff options, she first gets a paid tariff with them (the test's own in-process call).
    public static void WithServer(JsonObject options, Action<string, Telromex.Server.DataStore> job)
    {
        // Port 0 lets the system pick a free port. The listener is stopped at once so the server
        // can bind that port itself.
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        string dir = Path.Combine(Path.GetTempPath(), "telromex-test-" + Guid.NewGuid().ToString("N"));
        var server = Telromex.Server.Program.Create(port, dir, out var data);
        server.StartAsync().Wait();
        ServerRedirect.Target = new Uri("http://127.0.0.1:" + port);
        ServerRedirect.Hosts.Add("telromex.example");
        // The user signed in before this call is put back in finally, so later tests see the user
        // they had.
        UserObject before = UGlobalParameters.CurrentUser;
        try
        {
            if (options != null)
                Telromex.Server.Shop.GivePaidTariff(data, "anna", new JsonObject { ["options"] = options });
            UserObject user = UserObject.CreateNew();
            UGlobalParameters.CurrentUser = user;
            user.APITelromex.SetDomain(APITelromex.RootDomain);
            user.APITelromex.Init("anna", "anna", 86400f);
            // The user's parameters come from the server replacement before the job runs, so the
            // job starts with them loaded.
            RunLive(user.InitParamsFromWeb(null, true));
            job(dir, data);
        }
        finally
        {
            ServerRedirect.Target = null;
            ServerRedirect.Hosts.Clear();
            UGlobalParameters.CurrentUser = before;
            server.StopAsync().Wait();
            // A directory that cannot be deleted is left in place. Only IOException is caught; any
            // other exception still fails the test.
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }
}
