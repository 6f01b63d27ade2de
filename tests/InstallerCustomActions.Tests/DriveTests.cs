using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using OrbitReader20.Install;
using Xunit;

// Each test runs in a new temporary folder that stands in for drive C: and is the current folder,
// so every C:\... path of the installer is one name inside it. Being one class, these tests never
// run in parallel with each other.
public class DriveTests : IDisposable
{
    const string DriverUtility = @"C:\Program Files\Freedom Scientific\Utilities\DriverUtility.exe";
    const string ThirdParty = @"C:\Program Files\Freedom Scientific\Shared\Drivers\Braille\1.0\ThirdParty\";
    /// <summary>
    /// Swapping backslashes for slashes turns the same path into real nested folders, where the
    /// utility's copy actually lives and writes drivers.txt beside itself.
    /// </summary>
    static readonly string DriverUtilityTree = DriverUtility.Replace('\\', '/');

    readonly string previousDirectory = Environment.CurrentDirectory;
    /// <summary>
    /// A fresh random folder for each test, since xUnit builds a new instance of the class for
    /// every test.
    /// </summary>
    readonly string drive = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    /// <summary>
    /// An empty InstallContext, so the actions see no command-line parameters.
    /// </summary>
    readonly HostedInstaller installer = new HostedInstaller { Context = new InstallContext() };
    /// <summary>
    /// Shared by Install, Rollback and Uninstall within one test, as the host passes one state
    /// between steps.
    /// </summary>
    readonly IDictionary state = new Hashtable();

    // The host raises the protected OnBeforeInstall itself, since Mono's Installer.Install does not.
    class HostedInstaller : InstallerCustomActions
    {
        public void BeforeInstall(IDictionary savedState) => OnBeforeInstall(savedState);
    }

    public DriveTests()
    {
        Directory.CreateDirectory(drive);
        Environment.CurrentDirectory = drive;
    }

    public void Dispose()
    {
        // The old folder is restored before the delete, so the process does not keep working in a
        // folder that no longer exists.
        Environment.CurrentDirectory = previousDirectory;
        Directory.Delete(drive, true);
    }

    // As run.sh lays it out: the program in the folder tree, linked from the one name that Mono looks up first.
    static void PutDriverUtility()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(DriverUtilityTree));
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DriverUtility.exe"), DriverUtilityTree);
        // File.Copy leaves the copy without an execute bit, so chmod adds it before the file is
        // started as a program.
        Process.Start("chmod", $"+x \"{DriverUtilityTree}\"").WaitForExit();
        // The link's name is the whole Windows path, which is what the installer's C:\... path
        // resolves to in the current folder.
        Process.Start("ln", $"-s \"{DriverUtilityTree}\" \"{DriverUtility}\"").WaitForExit();
    }

    static string[] RegisteredDrivers() =>
        File.ReadAllLines(Path.Combine(Path.GetDirectoryName(DriverUtilityTree), "drivers.txt"));

    static void PutLeftovers()
    {
        // A driver folder and a shortcut that removing the driver has to delete, as
        // AssertDriverAndLeftoversGone checks.
        Directory.CreateDirectory(ThirdParty + "OrbitReader20");
        File.WriteAllText(Path.Combine(ThirdParty + "OrbitReader20", "OrbitReader20.dll"), "");
        File.WriteAllText(ThirdParty + "uninstaller.exe.lnk", "");
    }

    static void AssertDriverAndLeftoversGone()
    {
        // An empty file means the utility's remove action dropped the line that Install registered
        // under the OrbitReader20 label.
        Assert.Empty(RegisteredDrivers());
        Assert.False(Directory.Exists(ThirdParty + "OrbitReader20"));
        Assert.False(File.Exists(ThirdParty + "uninstaller.exe.lnk"));
    }

    void Install()
    {
        installer.BeforeInstall(state);
        installer.Install(state);
    }

    [Fact]
    public void InstallRegistersTheDriver()
    {
        PutDriverUtility();

        Install();

        // Exactly one line, holding the arguments the installer passed to the utility; each
        // expected switch is checked as a substring of it.
        string driver = Assert.Single(RegisteredDrivers());
        foreach (string value in new[] { "/l OrbitReader20", "/n OR20", "/p USB", "/default" })
        {
            Assert.Contains(value, driver);
        }
    }

    [Fact]
    public void A64BitSystemIsRefusedAndTheDriverRemoved()
    {
        PutDriverUtility();
        Install();
        PutLeftovers();
        // With this folder present, OnBeforeInstall sees a 64-bit system.
        Directory.CreateDirectory(@"C:\Program Files (x86)\");

        // A new state is enough here, since only the refusal matters; the driver registered by the
        // earlier Install must still be removed.
        var refusal = Assert.Throws<InstallException>(() => installer.BeforeInstall(new Hashtable()));

        Assert.Equal("This insaller is for 32 bit OS.", refusal.Message);
        AssertDriverAndLeftoversGone();
    }

    [Fact]
    public void RollbackAfterInstallRemovesTheDriver()
    {
        PutDriverUtility();
        PutLeftovers();
        Install();

        installer.Rollback(state);

        AssertDriverAndLeftoversGone();
    }

    [Fact]
    public void InstallFailsWithoutTheDriverUtility()
    {
        // No PutDriverUtility here, so the utility path does not exist and Install has to throw
        // InstallException.
        Assert.Throws<InstallException>(() => Install());
    }

    [Fact]
    public void UninstallRemovesTheDriverAndThisUsersKeyboardMaps()
    {
        const string settings = @"\AppData\Roaming\Freedom Scientific\JAWS\18.0\Settings\";
        string[] keyboardMaps =
        {
            @"C:\Users\" + Environment.UserName + settings + @"enu\Default.jkm",
            @"C:\Users\" + Environment.UserName + settings + @"VoiceProfiles\Default.jkm",
        };
        // Another user's map must survive, so uninstall may delete maps only under this user's
        // profile.
        string otherUsersMap = @"C:\Users\other" + settings + @"enu\Default.jkm";
        PutDriverUtility();
        Install();
        PutLeftovers();
        foreach (string map in keyboardMaps)
        {
            // Each path is one flat file name in the current folder, so no folders have to be
            // created first.
            File.WriteAllText(map, "");
        }
        File.WriteAllText(otherUsersMap, "");

        installer.Uninstall(state);

        AssertDriverAndLeftoversGone();
        Assert.All(keyboardMaps, map => Assert.False(File.Exists(map)));
        Assert.True(File.Exists(otherUsersMap));
        // A second Uninstall, with nothing left to remove, must not throw; xUnit fails the test on
        // any exception.
        installer.Uninstall(state);
    }
}
