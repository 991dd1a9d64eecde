/*
 * Tests reach the non-public methods of the os.Win type, loaded by reflection, through run, which
 * swaps console input and output for strings so that each test can feed text and check what was
 * printed. The wmi test also points the WMI stub at a temporary file and reads the error stream.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

public class WinTests
{
    private static Type win = Type.GetType("os.Win, Win");

    private static String run(String method, String input, params Object[] args)
    {
        StringWriter o = new StringWriter();
        Console.SetIn(new StringReader(input));
        Console.SetOut(o);
        MethodInfo m = win.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
        m.Invoke(m.IsStatic ? null : Activator.CreateInstance(win), args);
        return o.ToString();
    }

    [Fact]
    public void checkPrintsNothing()
    {
        Assert.Equal("", run("Main", "", (Object)new String[] { "wrong", "nowUtcDateTime" }));
        Assert.Equal("", run("Main", "", (Object)new String[] { "nowUtcDateTime" }));
    }

    [Fact]
    public void wmiPrintsValues()
    {
        String repo = Path.GetTempFileName();
        // Rows differ in class-name case, so the stub's case-insensitive match returns both NIC
        // rows; "Mac" without "=" yields a null value, and "{}" an empty array.
        File.WriteAllText(repo, "Win32_OperatingSystem\tCaption=x\nwin32_nic\tIP={a,b}\tMac=m\nWin32_NIC\tIP={}\tMac\n");
        Environment.SetEnvironmentVariable("WMI_REPOSITORY", repo);
        StringWriter err = new StringWriter();
        Console.SetError(err);
        String output = run("wmi", "ip\nSELECT IP FROM Win32_NIC\nip\nmac\nselect * from WIN32_NIC\nMac\n"
            + "bad\nSELECT * FROM Win32_NIC WHERE Mac='m'\nMac\nmiss\nSELECT * FROM Win32_OperatingSystem\nNone\n"
            + "# ghi input end\nafter\nSELECT * FROM Win32_NIC\nMac\n");
        // Each block's name is echoed, its values follow and a blank line ends it, while the block
        // after "# ghi input end" prints nothing.
        Assert.Equal("ip\na, b\n\nmac\nm\n\nbad\n\nmiss\n\n", output);
        Assert.StartsWith("C# Exception (bad): Invalid query", err.ToString());
        Assert.Contains("C# Exception (miss): ", err.ToString());
    }

    [Fact]
    public void nowUtcDateTimePrintsNow()
    {
        DateTime t = DateTime.ParseExact(run("nowUtcDateTime", "").Trim(), "yyyy-MM-dd HH:mm:ss", null);
        // One minute of tolerance covers the fractional seconds that the printed format drops.
        Assert.True(Math.Abs((DateTime.UtcNow - t).TotalMinutes) < 1);
    }

    [Fact]
    public void currentProcessStartTimePrintsStart()
    {
        DateTime start = Process.GetCurrentProcess().StartTime.ToUniversalTime();
        Assert.Equal(start.ToString("yyyy-MM-dd HH:mm:ss"), run("currentProcessStartTime", "").Trim());
    }
}
