/*
 * Tests run the ProxyConsole program's entry point in-process with chosen arguments, capture what
 * it prints, and then read ProxyEnable and ProxyServer from the current user's Internet Settings
 * registry key. Every test shares that real key, so tests checking clear or no-argument behaviour
 * first run a server argument to set known values.
 */
using System;
using System.IO;
using Microsoft.Win32;
using ProxyConsole;
using Xunit;

public class ProgramTests
{
    const string Subkey = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";

    public ProgramTests()
    {
        // Windows always has this key; Mono's registry may not.
        Registry.CurrentUser.CreateSubKey(Subkey).Close();
    }

    static string Run(params string[] args)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        // Main's string[] is wrapped in an object array because Invoke spreads that array over
        // parameters; restoring Console.Out in finally keeps later output visible even if Main
        // throws.
        try { typeof(IESetting).Assembly.EntryPoint.Invoke(null, new object[] { args }); }
        finally { Console.SetOut(console); }
        // Carriage returns are removed so the expected strings can use plain newlines on any
        // platform.
        return output.ToString().Replace("\r", "");
    }

    static object Read(string name)
    {
        using (var key = Registry.CurrentUser.OpenSubKey(Subkey))
            return key.GetValue(name);
    }

    [Fact]
    public void ServerTurnsProxyOn()
    {
        Assert.Equal("127.0.0.1:8888  \n1\n1\nsetproxy:127.0.0.1:8888\n", Run("127.0.0.1:8888"));
        Assert.Equal(1, Read("ProxyEnable"));
        Assert.Equal("127.0.0.1:8888", Read("ProxyServer"));
    }

    [Fact]
    public void ClearTurnsProxyOffAndBlanksServer()
    {
        Run("127.0.0.1:8888");
        Assert.Equal("clear  \n0\n0\nreset:\n", Run("clear"));
        Assert.Equal(0, Read("ProxyEnable"));
        Assert.Equal("", Read("ProxyServer"));
    }

    [Fact]
    public void NoArgumentPrintsEmptyLineAndChangesNothing()
    {
        Run("127.0.0.1:8888");
        // Only a newline is printed, and the values left by the preceding run stay unchanged.
        Assert.Equal("\n", Run());
        Assert.Equal(1, Read("ProxyEnable"));
        Assert.Equal("127.0.0.1:8888", Read("ProxyServer"));
    }
}
