/*
 * Runs the built HPInstaller and installZENDADOR programs under mono, each in a fresh temp folder,
 * and checks their exit codes, console output and calls.log. Setup writes an
 * HPInstaller.exe.config and copies stubs/installer.sh in as setup.exe, pre.sh and post.sh. The
 * script's exit code is passed through STUB_EXIT by Mono. Calls reads calls.log, which the tests
 * treat as the record of each launch.
 */
using System.Diagnostics;
using System.Xml.Linq;
using Xunit;

// Runs the built programs under mono in a fresh folder, as their users start them.
public class ProgramTests
{
    /// <summary>
    /// BaseDirectory is like tests/bin/Debug/net8.0/, so four steps up reach the repository root.
    /// </summary>
    static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../"));
    /// <summary>
    /// Parent of the net8.0 folder, e.g. Debug, so the test picks the program build from the same
    /// configuration.
    /// </summary>
    static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;

    static string NewFolder(string program)
    {
        // The extra "run" level keeps files named dir + "setup.exe", with no separator, inside the
        // fresh temp folder.
        string dir = Path.Combine(Directory.CreateTempSubdirectory().FullName, "run");
        Directory.CreateDirectory(dir);
        File.Copy(Path.Combine(Root, "src", program, "bin", Configuration, "net48", program + ".exe"), Path.Combine(dir, program + ".exe"));
        return dir;
    }

    // The stand-in exits with stubExit; Linux keeps 8 bits of the program's exit code.
    static (int, string) Mono(string dir, string args, string stubExit = "0")
    {
        var psi = new ProcessStartInfo("mono", args) { WorkingDirectory = dir, RedirectStandardOutput = true };
        psi.Environment["STUB_EXIT"] = stubExit;
        using var p = Process.Start(psi)!;
        // Output is read to the end before WaitForExit, so a full pipe buffer cannot block the
        // child.
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return (p.ExitCode, output);
    }

    // HPInstaller with the stand-in as setup.exe, pre.sh and post.sh; settings are key, value pairs
    // over these, a null value leaving the key out.
    static string Setup(params string[] settings)
    {
        string dir = NewFolder("HPInstaller");
        var values = new Dictionary<string, string> { ["appName"] = "setup.exe", ["silentArgs"] = "/s", ["normalArgs"] = "",
            ["cancelCode"] = "7", ["successCode"] = "0", ["runOnSuccessApp"] = "", ["runOnSuccessAppArgs"] = "",
            ["preLaunchApp"] = "", ["preLaunchAppArgs"] = "" };
        // Pairs override the defaults; an odd count throws on settings[i + 1].
        for (int i = 0; i < settings.Length; i += 2) values[settings[i]] = settings[i + 1];
        // Null values are filtered out, so the key is missing from appSettings.
        new XElement("configuration", new XElement("appSettings", values.Where(kv => kv.Value != null)
            .Select(kv => new XElement("add", new XAttribute("key", kv.Key), new XAttribute("value", kv.Value)))))
            .Save(Path.Combine(dir, "HPInstaller.exe.config"));
        foreach (string name in new[] { "setup.exe", "pre.sh", "post.sh" })
            File.Copy(Path.Combine(Root, "stubs/installer.sh"), Path.Combine(dir, name));
        return dir;
    }

    /// <summary>
    /// No file means nothing was launched.
    /// </summary>
    static string Calls(string dir) => File.Exists(Path.Combine(dir, "calls.log")) ? File.ReadAllText(Path.Combine(dir, "calls.log")) : "";

    [Fact]
    public void Install_MapsExitCodeTo0_1602_Or259()
    {
        string dir = Setup();
        Assert.Equal((0, "0"), Mono(dir, "HPInstaller.exe /s"));
        // Exit 7 equals cancelCode, so the program returns 1602, seen as 66.
        Assert.Equal((1602 % 256, "7"), Mono(dir, "HPInstaller.exe /s", "7"));
        // Exit 5 matches neither code, so the program returns 259, seen as 3.
        Assert.Equal((259 % 256, "5"), Mono(dir, "HPInstaller.exe /s", "5"));
        Assert.Equal("setup.exe /s\nsetup.exe /s\nsetup.exe /s\n", Calls(dir));
    }

    [Fact]
    public void SilentSwitch_FirstArgumentOnly_AnyCase()
    {
        string dir = Setup();
        Mono(dir, "HPInstaller.exe -S");
        Mono(dir, "HPInstaller.exe");
        Mono(dir, "HPInstaller.exe x /s");
        // "-S" counts as silent; the non-silent calls end in a space with no switch; "/s" as the
        // second argument is ignored.
        Assert.Equal("setup.exe /s\nsetup.exe \nsetup.exe \n", Calls(dir));
    }

    [Fact]
    public void NormalArgs_Appended_LogSwitchOnlyWhenItsFolderExists()
    {
        string dir = Setup("normalArgs", "--quiet");
        Mono(dir, "HPInstaller.exe /s");
        Assert.Equal("setup.exe /s --quiet\n", Calls(dir));

        dir = Setup("normalArgs", @"/l logs\x.log");
        Mono(dir, "HPInstaller.exe");
        // The folder name keeps the leading space and backslash. Only after it exists does the log
        // switch appear, with the backslash dropped.
        Directory.CreateDirectory(Path.Combine(dir, @" logs\"));
        Mono(dir, "HPInstaller.exe");
        Assert.Equal("setup.exe \nsetup.exe /l logsx.log\n", Calls(dir));
    }

    [Fact]
    public void PreLaunchHelper_RunsBeforeInstaller()
    {
        string dir = Setup("preLaunchApp", "pre.sh", "preLaunchAppArgs", "a b");
        Mono(dir, "HPInstaller.exe");
        Assert.Equal("pre.sh a b\nsetup.exe \n", Calls(dir));
    }

    [Fact]
    public void PostInstallProgram_RunsOnlyAfterSuccess()
    {
        string dir = Setup("runOnSuccessApp", "post.sh", "runOnSuccessAppArgs", "x");
        // The failed install returns 3 and post.sh is not run.
        Assert.Equal((3, "5"), Mono(dir, "HPInstaller.exe", "5"));
        Assert.Equal((0, "0"), Mono(dir, "HPInstaller.exe"));
        Assert.Equal("setup.exe \nsetup.exe \npost.sh x\n", Calls(dir));
    }

    [Fact]
    public void Cleanup_DeletesCurrentDirectoryJoinedToAppName()
    {
        string dir = Setup();
        // This file sits beside the run folder, not inside it.
        File.WriteAllText(dir + "setup.exe", "");
        Assert.Equal((0, "0"), Mono(dir, "HPInstaller.exe"));
        Assert.False(File.Exists(dir + "setup.exe"));
    }

    [Fact]
    public void BadSettings_MissingOrNotANumber_Give259()
    {
        // The first setup drops preLaunchApp; the second makes cancelCode not a number.
        foreach (string dir in new[] { Setup("preLaunchApp", null), Setup("cancelCode", "no") })
        {
            var (code, output) = Mono(dir, "HPInstaller.exe");
            Assert.Equal(259 % 256, code);
            Assert.NotEmpty(output);
            // Neither bad config launches anything.
            Assert.Equal("", Calls(dir));
        }
    }

    [Fact]
    public void InstallZendador_PrintsAndReturnsLastResultOr259()
    {
        string dir = NewFolder("installZENDADOR");
        // Two lines start with ResultCode=; the later one, 17, is the expected result.
        File.WriteAllText(Path.Combine(dir, "setup.log"), "[Result]\nResultCode=-5\nOther=1\nResultCode=17\n");
        Assert.Equal((17, "17"), Mono(dir, "installZENDADOR.exe setup.log ResultCode="));
        // A missing log gives 259, seen as 3.
        Assert.Equal((259 % 256, "259"), Mono(dir, "installZENDADOR.exe missing.log ResultCode="));
    }
}
