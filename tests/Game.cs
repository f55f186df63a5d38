using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The game's singletons are static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty scene, no open log and an empty log folder, in a data folder of
/// the test run's own; the logs are sent to an FTP stand-in on this machine.
/// </summary>
static class Game
{
    public static readonly int FtpPort = FreePort();
    public static readonly string Logs;

    static Game()
    {
        var data = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", data);
        Environment.SetEnvironmentVariable("LOG_FTP_HOST", "ftp://127.0.0.1:" + FtpPort + "/");
        Logs = data + "/DynaTrisLogs/";
    }

    public static LogControler Reset()
    {
        var log = LogControler.GetInstance();
        log.StopLog();
        foreach (var go in UnityEngine.Object.FindObjectsOfType<GameObject>()) UnityEngine.Object.Destroy(go);
        foreach (var file in Directory.GetFiles(Logs)) File.Delete(file);
        return log;
    }

    public static void Frames(int count)
    {
        for (; count > 0; count--) PlayerLoop.Frame();
    }

    public static string StartLog()
    {
        var name = LogControler.GetInstance().GetNewLogName(0);
        LogControler.GetInstance().StartLog(name, LogControler.Mode.WRITER);
        return name;
    }

    // Ends the log and parses it: the whole file must be JSON.
    public static JArray StopLog(string name)
    {
        LogControler.GetInstance().StopLog();
        return JArray.Parse(File.ReadAllText(Logs + name));
    }

    public static JToken[] Entries(JArray log, string eventName) => log.Where(e => (string)e["event"] == eventName).ToArray();

    public static Vector3 V(float x, float y) => new Vector3(x, y, 0f);

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
