/*
 * Tests PathUtils, which keeps per-type global and user folders in TLA Paths.xml under the
 * registry's HomePath and turns macro paths into system paths. The constructor points HomePath and
 * ProgramDataPath at a fresh scratch folder, so each new PathUtils reads and writes only there.
 * Dispose deletes that folder, plus a folder under the documents path when a test made one. Tests
 * read the saved XML back through SavedPaths to check what a call persisted.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using Xunit;
using PathType = PathUtils.PathType;
using PathFlavor = PathUtils.PathFlavor;

/// <summary>
/// Each test installs into its own scratch folder: the registry (a file store under Mono) and the
/// documents folder are redirected by tla700.runsettings.
/// </summary>
public class PathUtilsTests : IDisposable
{
    readonly string m_root;
    string m_homeFolder;

    public PathUtilsTests()
    {
        string home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        // Refuses to run unless the documents folder lies under the test root and the Mono
        // registry path is set, since the constructor writes registry values.
        if (!home.StartsWith("/tmp/tla700-tests/") || Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            throw new InvalidOperationException("tla700.runsettings was not applied; refusing to touch the real user paths");

        // The root ends in a forward slash so names can be appended directly, and the GUID keeps
        // concurrent tests apart.
        m_root = "/tmp/tla700-tests/paths-" + Guid.NewGuid().ToString("N") + "/";
        Directory.CreateDirectory(m_root);
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Zalrotor\TLA700"))
        {
            key.SetValue("HomePath", m_root);
            key.SetValue("ProgramDataPath", m_root + "ProgramData");
            // InstallPath and LATriggersPath are the values MacroToSystemPath substitutes in its
            // test.
            key.SetValue("InstallPath", @"D:\TLA 700\");
            key.SetValue("LATriggersPath", @"D:\TLA 700\Setups\LATriggers\");
        }
    }

    public void Dispose()
    {
        Directory.Delete(m_root, true);
        // Set only by the home-macro test, whose folder sits under the documents path rather than
        // the scratch root.
        if (m_homeFolder != null)
            Directory.Delete(m_homeFolder, true);
    }

    // The code keeps Windows folder paths, which end in a backslash.
    string Folder(string name)
    {
        string path = m_root + name + @"\";
        Directory.CreateDirectory(path);
        return path;
    }

    XmlDocument SavedPaths(string file = "TLA Paths.xml")
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(m_root + file);
        return doc;
    }

    [Fact]
    public void UnreadablePathFileIsRebuiltWithAFactoryDefaultForEveryType()
    {
        File.WriteAllText(m_root + "TLA Paths.xml", "not xml");

        PathUtils paths = new PathUtils();

        // The unreadable file is replaced by a Global set of 18 PathSpec entries. The trigger
        // default, the documents path plus TLA\Triggers\, is also created on disk.
        Assert.Equal(18, SavedPaths().SelectNodes("/PathConfig/PathSet[@type='Global']/PathSpec").Count);
        string triggers = paths.GlobalPath(PathType.TriggerFile);
        Assert.Equal(paths.MyDocumentsPath + @"TLA\Triggers\", triggers);
        Assert.True(Directory.Exists(triggers));
    }

    [Fact]
    public void GlobalPathIsSavedInHomeMacroFormAndReadByTheNextStart()
    {
        string docs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        // Appending directly to the documents path D gives a folder DSymbols-x\, which the file
        // then holds as %HOMEPATH%Symbols-x\.
        string symbols = m_homeFolder = docs + "Symbols-" + Guid.NewGuid().ToString("N") + @"\";
        Directory.CreateDirectory(symbols);

        Assert.True(new PathUtils().GlobalPath(PathType.SymbolFile, symbols));

        XmlNode spec = SavedPaths().SelectSingleNode("/PathConfig/PathSet[@type='Global']/PathSpec[@type='SymbolFile']");
        Assert.Equal("%HOMEPATH%" + symbols.Substring(docs.Length), spec.Attributes["path"].Value);
        // A second PathUtils reads the file anew and must expand the macro back to the full
        // folder.
        Assert.Equal(symbols, new PathUtils().GlobalPath(PathType.SymbolFile));
    }

    [Fact]
    public void UserPathFallsBackToTheUsersDefaultThenToTheGlobalPath()
    {
        PathUtils paths = new PathUtils();
        string global = Folder("Global"), userDefault = Folder("UserDefault"), load = Folder("Load");

        paths.GlobalPath(PathType.FilterDefFile, global);
        // With no user entry, a user Load path resolves to the global one.
        Assert.Equal(global, paths.UserPath(PathType.FilterDefFile, PathFlavor.Load));

        paths.DefaultUserPath(PathType.FilterDefFile, userDefault);
        paths.UserPath(PathType.FilterDefFile, PathFlavor.Load, load);
        Assert.Equal(load, paths.UserPath(PathType.FilterDefFile, PathFlavor.Load));
        // Save has no entry of its own, so it falls back to the user's default rather than to the
        // Load path.
        Assert.Equal(userDefault, paths.UserPath(PathType.FilterDefFile, PathFlavor.Save));

        // Choosing the global folder as the user's default removes the user's entry from the file.
        paths.DefaultUserPath(PathType.FilterDefFile, global);
        Assert.Null(SavedPaths().SelectSingleNode("/PathConfig/PathSet[@type='User']"));
        Assert.Equal(global, paths.UserPath(PathType.FilterDefFile, PathFlavor.Save));
    }

    [Fact]
    public void AFilePathSetsItsFolderAndAPathInAMissingFolderIsRefused()
    {
        PathUtils paths = new PathUtils();
        string exports = Folder("Exports");

        // A file path is accepted and its folder is stored. A file in a folder that does not exist
        // is refused and leaves the stored folder unchanged.
        Assert.True(paths.GlobalPath(PathType.DataExportFile, exports + "/listing.txt"));
        Assert.False(paths.GlobalPath(PathType.DataExportFile, m_root + @"Missing\/listing.txt"));
        Assert.Equal(exports, paths.GlobalPath(PathType.DataExportFile));
    }

    [Fact]
    public void MacroToSystemPathPutsTheInstalledFolderForTheMacroOrTheStandardFolder()
    {
        PathUtils paths = new PathUtils();

        // The lower-case %tlapath% is expanded to InstallPath, and the doubled separator after it
        // collapses to one. A path in the standard trigger folder is moved to LATriggersPath, and
        // %TLAPATH% for a symbol file is left as written.
        Assert.Equal(@"D:\TLA 700\System\a.tla", paths.MacroToSystemPath(PathType.TLAInstallPath, @"%tlapath%\\System\a.tla"));
        Assert.Equal(@"D:\TLA 700\Setups\LATriggers\t.tla",
            paths.MacroToSystemPath(PathType.TriggerFile, @"C:\Program Files\TLA 700\Setups\LATriggers\t.tla"));
        Assert.Equal(@"%TLAPATH%\s.tsf", paths.MacroToSystemPath(PathType.SymbolFile, @"%TLAPATH%\s.tsf"));
    }

    [Fact]
    public void StartRemovesTheDataFoldersOfEndedProcessesOnly()
    {
        string data = m_root + @"ProgramData\data";
        // Starting a PathUtils removes PID2147483646, while PID12 copy, whose name has text after
        // the number, stays.
        Directory.CreateDirectory(Path.Combine(data, "PID2147483646"));
        Directory.CreateDirectory(Path.Combine(data, "PID12 copy"));

        new PathUtils();

        Assert.False(Directory.Exists(Path.Combine(data, "PID2147483646")));
        Assert.True(Directory.Exists(Path.Combine(data, "PID12 copy")));
    }

    [Fact]
    public void ClearAllPathsKeepsABackupAndRestoresTheFactoryDefaults()
    {
        PathUtils paths = new PathUtils();
        string saves = Folder("Saves"), user = Folder("User");
        paths.GlobalPath(PathType.RepetitiveSaveFile, saves);
        paths.UserPath(PathType.RepetitiveSaveFile, PathFlavor.Load, user);

        // ClearAllPaths(true) writes the old settings to TLA Paths.backup.xml. Afterwards both the
        // global path and the user Load path return the factory folder under the documents path.
        Assert.True(paths.ClearAllPaths(true));

        XmlNode backup = SavedPaths("TLA Paths.backup.xml").SelectSingleNode("//PathSpec[@type='RepetitiveSaveFile']");
        Assert.Equal(saves, backup.Attributes["path"].Value);
        string factory = paths.MyDocumentsPath + @"TLA\Repet Saves\";
        Assert.Equal(factory, paths.GlobalPath(PathType.RepetitiveSaveFile));
        Assert.Equal(factory, paths.UserPath(PathType.RepetitiveSaveFile, PathFlavor.Load));
    }
}
