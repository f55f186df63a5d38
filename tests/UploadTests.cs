/*
 * Runs pyftpdlib as a child process on Game.FtpPort, writing into a fresh temporary folder, and
 * lets ApplicationControler's per-frame upload send the files in Game.Logs. Files are gzipped,
 * sent one at a time and removed locally, so Sent checks that neither the file nor its .gz is
 * left. WaitFor polls every 10 ms for up to 10 s, and FramesUntil also plays a frame after each
 * sleep so the upload moves on in real time. Dispose kills the server after each test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The upload that ApplicationControler drives each frame, to the FTP stand-in started on the port
/// that LOG_FTP_HOST names.
/// </summary>
public class UploadTests : IDisposable
{
    readonly LogControler log = Game.Reset();
    /// <summary>
    /// A unique folder for each test instance, so files from one test never show up in another.
    /// </summary>
    readonly string received = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
    Process server;

    void StartServer()
    {
        server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
            $"-m pyftpdlib -i 127.0.0.1 -p {Game.FtpPort} -w -u ftp_user -P \"<FTP_PASSWORD>\" -d \"{received}\"") { UseShellExecute = false });
        // Polls until a TCP connection succeeds, so the server is listening before the test goes
        // on; the assert fails after 10 s.
        Assert.True(WaitFor(() => {
            try {
                new TcpClient("127.0.0.1", Game.FtpPort).Close();
                return true;
            }
            catch (SocketException) {
                return false;
            }
        }, Thread.Sleep));
    }

    public void Dispose() => server?.Kill();

    // Calls step until the condition holds, for 10 s at most.
    static bool WaitFor(Func<bool> condition, Action<int> step)
    {
        // The condition is checked once more after the loop so that a state reached during the
        // last step still counts.
        for (var watch = Stopwatch.StartNew(); watch.Elapsed.TotalSeconds < 10; step(10)) {
            if (condition()) return true;
        }
        return condition();
    }

    // Plays frames until the condition holds, giving the upload its real time.
    static bool FramesUntil(Func<bool> condition) => WaitFor(condition, ms => { Thread.Sleep(ms); Game.Frames(1); });

    bool Sent(string file) => !File.Exists(Game.Logs + file) && !File.Exists(Game.Logs + file + ".gz");

    [Fact]
    public void SendsOneFileAtATimeInOrderAndSkipsAnOpenLog()
    {
        StartServer();
        var name = Game.StartLog();
        log.Gameover();
        log.StopLog();
        var content = File.ReadAllText(Game.Logs + name);
        File.WriteAllText(Game.Logs + "a.corrupted", "[");
        File.WriteAllText(Game.Logs + "b.quest", "{}");
        File.WriteAllText(Game.Logs + "c.gquest", "{}");
        // Getting the instance starts the upload, which its frame updates then drive.
        ApplicationControler.GetInstance();

        // The log goes first, then the .gquest and .quest questionnaires, and the corrupted log
        // last; each one arrives gzipped under its own name.
        foreach (var file in new[] { name, "c.gquest", "b.quest", "a.corrupted" }) {
            Assert.True(FramesUntil(() => Sent(file)), file);
            Assert.True(File.Exists(Path.Combine(received, file + ".gz")));
        }
        // Unzipping the received log gives back the exact text that was written.
        using (var gz = new GZipStream(File.OpenRead(Path.Combine(received, name + ".gz")), CompressionMode.Decompress)) {
            Assert.Equal(content, new StreamReader(gz).ReadToEnd());
        }

        // A log whose lock exists is being written: it is not even compressed.
        name = Game.StartLog();
        // Thirty frames pass, yet a log whose lock still exists is not even compressed.
        Game.Frames(30);
        Assert.False(File.Exists(Game.Logs + name + ".gz"));
    }

    [Fact]
    public void AFailedUploadKeepsTheFileAndTriesAgainAfterTenSeconds()
    {
        File.WriteAllText(Game.Logs + "a.quest", "{}");
        ApplicationControler.GetInstance();
        // uploadFailure is a private static flag; it turns true once an attempt fails while no
        // server is running.
        var failure = typeof(LogControler).GetField("uploadFailure", BindingFlags.NonPublic | BindingFlags.Static);
        Assert.True(FramesUntil(() => (bool)failure.GetValue(null)));
        var failedAt = Time.frameCount;
        Assert.True(File.Exists(Game.Logs + "a.quest"));

        StartServer();
        // Even with the server up, the file stays until more than 600 frames have passed since the
        // failure, which the assert below checks.
        Game.Frames(590);
        Assert.True(FramesUntil(() => Sent("a.quest")));
        Assert.True(Time.frameCount - failedAt > 600);
    }
}
