/*
 * Runs the built program under mono with the arguments alpha and beta, then checks that its whole
 * standard output, trimmed, is one line with both arguments filled in.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class StartTest
{
    [Fact]
    public void RunsTheScriptWithTheArguments()
    {
        string program = Path.Combine(AppContext.BaseDirectory, "../../../../src/bin/Debug/net48/MainClass.exe");
        Process process = Process.Start(new ProcessStartInfo("mono", program + " alpha beta") { RedirectStandardOutput = true });

        // WaitForExit returns false once 60 seconds pass, so a program that hangs fails the test
        // instead of stalling it.
        Assert.True(process.WaitForExit(60000));
        Assert.Equal("Arguments: alpha, beta", process.StandardOutput.ReadToEnd().Trim());
    }
}
