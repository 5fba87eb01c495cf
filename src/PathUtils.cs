using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;

using Microsoft.Win32;

using Zalrotor.LogicAnalyzer.NetSystem;

internal class PathUtils : IDisposable
{
    private string m_homePath;
    private string m_TLAPath;
    private string m_serialPath;
    private string m_supportsPath;
    private string m_systemPath;
    private string m_firmwarePath;
    private string m_firmwareLogPath;
    private string m_laTriggersPath;
    private string m_programDataPath;

    private string m_xmlDocPath;
    private XmlDocument m_pathDocument;
    private bool m_xmlDocModified;
    private bool m_delayXMLWrite;
    private Dictionary<TypeFlavorKey, string> m_userPaths;

    #region Constructors (1) 

    public PathUtils()
    {
        m_homePath = LoadInstallationSetting("HomePath");
        m_TLAPath = LoadInstallationSetting("InstallPath");
        m_serialPath = LoadInstallationSetting("SerialPath");
        m_supportsPath = LoadInstallationSetting("SupportsPath");
        m_firmwarePath = LoadInstallationSetting("FirmwarePath");
        m_laTriggersPath = LoadInstallationSetting("LATriggersPath");
        m_programDataPath = LoadInstallationSetting("ProgramDataPath");
        m_firmwarePath = LoadInstallationSetting("FirmwarePath");
        m_firmwareLogPath = LoadInstallationSetting("FirmwareLogPath");

        m_userPaths = new Dictionary<TypeFlavorKey, string>(new TypeFlavorKey.EqualityComparer());

        // The home path is joined without adding a separator, so the registry value is expected to
        // end with a backslash. If the key is absent, the home path is empty and the file name is
        // resolved against the current directory.
        m_xmlDocPath = m_homePath + "TLA Paths.xml";
        m_pathDocument = new XmlDocument();
        m_xmlDocModified = false;
        m_delayXMLWrite = false;

        try
        {
            // Any load failure, whether the file is missing or malformed, rebuilds the defaults
            // and overwrites the file.
            m_pathDocument.Load(m_xmlDocPath);
        }
        catch (Exception)
        {
            CreateDefaultXMLDocument();
        }
        // There might be other TLA processes running than can interfere with the
        // following programdata operations, but it is assumed the user will close
        // all TLA applications before starting another, although this is not
        // required (TLA Process is designed to support multiple TLA clients).
        CleanupOldProgramDataPathsByPid();
    }

    #endregion Constructors 

    #region Properties (5) 

    /// <summary>
    /// Returns the Home Path, general TLA Installation directory
    /// </summary>
    public string HomePath
    {
        get { return m_homePath; }
    }

    /// <summary>
    /// Returns the directory used by the TLA for the version
    /// currently executing
    /// </summary>
    public string TLAPath
    {
        get { return m_TLAPath; }
    }
    public string SerialPath
    {
        get { return m_serialPath; }
    }
    public string SupportsPath
    {
        get { return m_supportsPath; }
    }
    public string FirmwarePath
    {
        get { return m_firmwarePath; }
    }
    public string LATriggersPath
    {
        get { return m_laTriggersPath; }
    }
    /// <summary>
    /// Gets directory for auto saves, driver logging, or firmware logging depending
    /// on the parameter type.
    /// </summary>
    /// <param name="type">A PathType of LogFiles, ProblemReports, or FirmwareLogs</param>
    /// <returns>A pointer to wide chars with the directory</returns>
    /// <example>If the TLA was given permission to create logs, this would return the logs directory.</example>
    public string ProgramDataPath(PathType type)
    {
        string path;
        switch (type)
        {
            case PathType.VisaStub:
                path = m_programDataPath; // C:\Documents and Settings\All Users\Application Data\TLA...
                break;
            case PathType.LogFiles:
                // Sub-folders are built directly onto the stored path, so it is expected to end
                // with a backslash.
                path = m_programDataPath + @"Log Files\"; // currently used by autosave
                break;
            case PathType.ProblemReports:
                path = m_programDataPath + @"ProblemReports\";
                break;
            case PathType.FirmwareLogs:
                // Firmware logs use their own registry location rather than a folder under the
                // program data path.
                path = m_firmwareLogPath;
                break;
            default:
                path = m_programDataPath;
                break;
        }
        // Create the directories if needed.
        if (!Directory.Exists(path))
        {
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception)
            {
                // If the folder cannot be created, the current directory with a trailing backslash
                // is returned, so callers always get some path back.
                path = AddTrailingBackslash(Environment.CurrentDirectory);
            }
        }

        return path;
    }
    public string ProgramDataPathByPid(string packageName)
    {
        if (string.IsNullOrEmpty(packageName))
        {
            // A null or empty package name uses a "data" sub-folder, and the cleanup method below
            // applies the same rule so it targets the same folder.
            packageName = "data";
        }
        // wanted to call this CommonDocPathByPid(), but no one would find it.
        string path = string.Format(@"{0}\data\PID{1}\{2}\", m_programDataPath, CurrentTlaPid, packageName);
        if (!Directory.Exists(path))
        {
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception e)
            {
                Log.LogException(e);
                path = AddTrailingBackslash(Environment.CurrentDirectory);
            }
        }

        return path;
    }

    public void CleanupProgramDataPathForCurrentPid(string packageName)
    {
        if (string.IsNullOrEmpty(packageName))
        {
            packageName = "data";
        }
        // wanted to call this CommonDocPathByPid(), but no one would find it.
        string path = string.Format(@"{0}\data\PID{1}\{2}", m_programDataPath, CurrentTlaPid, packageName);
        // the packaging may have created someting like .\420\ScanChain.exe, and we are trying to delete data\PIDnnn,
        // which should only be empty sub-directories
        try
        {
            // This recursively deletes this process's package folder. Failures are only logged, so
            // callers continue even if files are locked.
            Directory.Delete(path, true);
        }
        catch (Exception e)
        {
            Log.LogException(e);
        }

    }

    public void CleanupOldProgramDataPathsByPid()
    {
        string path = string.Format(@"{0}\data", m_programDataPath);
        if (Directory.Exists(path))
        {
            string[] paths = Directory.GetDirectories(path);
            for (int ii = 0; ii < paths.Length; ++ii)
            {
                string oldPath = paths[ii];
                // The last "PID" in the folder path is taken, and the rest of the name must parse
                // as a whole integer. A name such as PID420 is removed once process 420 is gone.
                // Names with trailing text fail the parse and are kept.
                int pidStart = oldPath.LastIndexOf("PID", StringComparison.InvariantCultureIgnoreCase);
                if (0 <= pidStart)
                {
                    pidStart += 3; // skip the found 'PID'
                    int pid;
                    // extract the old pid number
                    if (Int32.TryParse(oldPath.Substring(pidStart), out pid))
                    {
                        // don't delete for another running instance of TLA
                        if (OtherTlaPids.Contains(pid) == false)
                        {
                            try
                            {
                                Directory.Delete(oldPath, true);
                            }
                            catch (Exception e)
                            {
                                Log.LogException(e);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// This method takes a given system file path and performs appropriate macro substitutions.
    /// It is used during execution of Macro functions in which the system file path is provided
    /// as a user specific path name, thus the need to convert to the exact system level path name.
    /// The macro names that are involved:
    /// %TLASYSTEMPATH%
    /// %TLASUPPORTPATH%
    /// %TLATRIGGERPATH%
    /// %TLASERIALPATH%
    /// %TLAPATH%
    /// Then the path returned is the path that the TLA acually sees during execution.
    /// </summary>
    /// <param name="type">PathType of the file.</param>
    /// <param name="savedPath">Path as supplied by the user during Macro execution.</param>
    /// <returns>
    /// PWChar of the system converted file path.
    /// </returns>
    public string MacroToSystemPath(PathType type, string savedPath)
    {
        string MacroName;     // first, try to change an expected MacroName into a real path name
        string existingPath;  // supplied by the input parameter as path
        string expectedPath;  // default system path

        switch (type)
        {
            case PathType.TriggerFile:
                MacroName = "%TLATRIGGERPATH%";
                // m_laTriggersPath is path of LATriggers plus os.pathSeparator.  
                // If this is ignored later on existingPath is
                // modified to an empty string.  This can happen below.
                existingPath = m_laTriggersPath.TrimEnd(new char[] { '\\' });
                expectedPath = @"C:\Program Files\TLA 700\Setups\LATriggers";
                break;
            case PathType.TLAInstallPath:
                MacroName = "%TLAPATH%";
                existingPath = m_TLAPath.TrimEnd(new char[] { '\\' });
                expectedPath = @"C:\Program Files\TLA 700";
                break;
            case PathType.SystemSupportFiles:
                MacroName = "%TLASUPPORTPATH%";
                existingPath = m_supportsPath.TrimEnd(new char[] { '\\' });
                expectedPath = @"C:\Program Files\TLA 700\Supports";
                break;
            case PathType.SystemFiles:
                MacroName = "%TLASYSTEMPATH%";
                existingPath = m_homePath.TrimEnd(new char[] { '\\' });
                expectedPath = @"C:\Program Files\TLA 700\System";
                break;
            case PathType.SerialPath:
                MacroName = "%TLASERIALPATH%";
                existingPath = m_serialPath.TrimEnd(new char[] { '\\' });
                expectedPath = @"C:\Program Files\TLA 700\Serial";
                break;
            default:
                //no manipulations to do 
                return savedPath;
        }

        // Input is normalised before matching, so repeated backslashes in the caller's path do not
        // defeat the prefix tests.
        savedPath = CleanPath(savedPath);

        // The prefix check runs first. Regex.Replace with the escaped macro then swaps every
        // case-insensitive match, not only the leading one. Escaping is needed because the macro
        // and paths contain characters with regex meaning, such as backslashes.
        if (savedPath.StartsWith(MacroName, StringComparison.OrdinalIgnoreCase))
        {
            // case insensitive replacement
            return Regex.Replace(savedPath, Regex.Escape(MacroName), existingPath, RegexOptions.IgnoreCase);
        }
        else if (false == savedPath.StartsWith(existingPath, StringComparison.OrdinalIgnoreCase) &&
                 savedPath.StartsWith(expectedPath, StringComparison.OrdinalIgnoreCase))
        {
            // Handle case where the path that is passed in doesn't
            // start with the existing path, but does start with
            // the expected path.
            savedPath = Regex.Replace(savedPath, Regex.Escape(expectedPath), existingPath, RegexOptions.IgnoreCase);
        }

        return savedPath;
    }

    /// <summary>
    /// Gets the special folder directory based on CSIDL_PERSONAL.
    /// </summary>
    /// <returns>A pointer to wide 16 chars</returns>
    /// <example>c:/users/xyz/My Documents</example>
    /// <remarks>Does not give you the APPDATA folder. To get that, use the shell Special Folder APIs...</remarks>
    public string MyDocumentsPath
    {
        get
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            return AddTrailingBackslash(path);
        }
    }

    /// <summary>
    /// Sets the default save directory for a given path type. This is the minimum level a user
    /// can set. There is no user setting if this method is overridden by the setting for any
    /// user.
    /// </summary>
    /// <param name="type">Type of File path to configure (Log, Setup, etc.)</param>
    /// <param name="path">File path</param>
    public bool GlobalPath(PathType type, string path)
    {
        if (false == CheckValidPath(ref path))
        {
            return false;
        }

        // Passing true creates the Global PathSet and PathSpec nodes when they are missing, so a
        // missing entry is added rather than rejected.
        XmlNode node = GetGlobalPathSpecNode(type, true);
        if (node != null && node.Attributes != null)
        {
            XmlAttribute attr = node.Attributes["path"];
            if (attr == null)
            {
                return false;
            }
            // Paths compare without regard to case. The node is marked modified only when the
            // value really changes. WriteXMLDocument then saves only if something changed, and it
            // returns true when nothing did.
            if (String.Compare(path, attr.Value, true) != 0) // true -> ignore case
            {
                attr.Value = path;
                m_xmlDocModified = true;
            }
            return WriteXMLDocument();
        }

        return false;
    }

    public string GlobalPath(PathType type)
    {
        XmlNode node = GetGlobalPathSpecNode(type, false);
        if (node != null && node.Attributes != null)
        {
            XmlAttribute attr = node.Attributes["path"];
            if (attr != null)
            {
                // Stored values may hold %HOMEPATH%, which is expanded for the current user here.
                // A stored directory that no longer exists falls through to the factory default.
                string path = AddTrailingBackslash(RemoveHomePathMacro(attr.Value));
                if (false == String.IsNullOrEmpty(path) && Directory.Exists(path))
                {
                    return path;
                }
            }
        }

        // a problem occurred -- use the factory default
        return FactoryDefaultGlobalPath(type);
    }

    /// <summary>
    /// Sets the current user's path for load or save of the specified file type.
    /// </summary>
    /// <param name="type">Type of File path to configure (Log, Setup, etc.)</param>
    /// <param name="flavor">One of the PathFlavors</param>
    /// <param name="path">The default directory for given type and flavor</param>
    public bool UserPath(PathType type, PathFlavor flavor, string path)
    {
        if (false == CheckValidPath(ref path))
        {
            return false;
        }

        TypeFlavorKey key = new TypeFlavorKey(type, flavor);
        // This is held only in memory and is never written to the XML file. ClearUserPaths and
        // ClearAllPaths discard it.
        m_userPaths[key] = path;
        return true;
    }

    public string UserPath(PathType type, PathFlavor flavor)
    {
        TypeFlavorKey key = new TypeFlavorKey(type, flavor);
        // Lookup order: in-memory user path, then the user's saved default, then the global path,
        // then the factory default. Each level is used only if its directory exists.
        if (m_userPaths.ContainsKey(key))
        {
            String path = AddTrailingBackslash(RemoveHomePathMacro(m_userPaths[key]));
            if (false == String.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                return path;
            }
        }

        return DefaultUserPath(type);
    }

    /// <summary>
    /// Sets the current user's default path for the specified file type. The Default User Path
    /// sets the preferred directory for saving TLA files of this type. First, the default path
    /// is examined and, if this type of file has not been saved in this directory, the LOAD path
    /// is examined. If neither exist, a system default directory is returned.
    /// </summary>
    /// <param name="type">Type of File path to configure (Log, Setup, etc.)</param>
    /// <param name="path">The default directory for given type</param>
    /// <remarks>
    /// If you want the DEFAULT to always be used before the LOAD, you will need to implement the logic and
    /// selection of the LOAD or DEFAULT before making the PathUtils class calls!
    /// </remarks>
    public bool DefaultUserPath(PathType type, string path)
    {
        if (false == CheckValidPath(ref path))
        {
            return false;
        }

        // CheckValidPath returns the path in macro form, so the global default is put in macro
        // form too before comparing.
        string defaultPath = InsertHomePathMacro(GlobalPath(type));
        if (String.Compare(path, defaultPath, true) == 0) // true -> ignore case
        {
            // Setting the UserDefault to the Global Default is equivalent to ClearUserPath()
            XmlNode userSetNode = GetUserPathSetNode(false);
            // Choosing the global default removes the user's entry instead of storing a copy, so
            // later changes to the global path still apply to this user.
            if (userSetNode != null)
            {
                XmlNode specNode = GetUserPathSpecNode(type, false);
                if (specNode != null)
                {
                    userSetNode.RemoveChild(specNode);
                    m_xmlDocModified = true;

                    // while we're at it, remove the User PathSet node if it is empty
                    if (false == userSetNode.HasChildNodes)
                    {
                        XmlNode configNode = GetPathConfigNode(false);
                        if (configNode != null)
                        {
                            configNode.RemoveChild(userSetNode);
                        }
                    }
                }
            }
        }
        else
        {
            XmlNode node = GetUserPathSpecNode(type, true);
            if (node != null && node.Attributes != null)
            {
                XmlAttribute attr = node.Attributes["path"];
                if (attr == null)
                {
                    return false;
                }
                if (String.Compare(path, attr.Value, true) != 0) // true -> ignore case
                {
                    attr.Value = path;
                    m_xmlDocModified = true;
                }
                return WriteXMLDocument();
            }
            return false;
        }

        // This is reached after a removal or when nothing was stored. The write only happens if a
        // node was removed.
        return WriteXMLDocument();
    }

    public string DefaultUserPath(PathType type)
    {
        XmlNode node = GetUserPathSpecNode(type, false);
        if (node != null && node.Attributes != null)
        {
            XmlAttribute attr = node.Attributes["path"];
            if (attr != null)
            {
                // the homepath macro is substituted while reading the configuration file
                string path = AddTrailingBackslash(RemoveHomePathMacro(attr.Value));
                if (false == String.IsNullOrEmpty(path) && Directory.Exists(path))
                {
                    return path;
                }
            }
        }

        return GlobalPath(type);
    }

    #region Macros (17) 

    /// <summary>
    /// Creates macro for current user's "My Documents" directory. This is useful
    /// for configuration files and recent file lists which might be moved from
    /// PC to PC.
    /// </summary>
    /// <returns>A pointer to wide chars which specifies the My Documents path</returns>
    /// <example><code> This path may look like
    /// C:/Documents and Settings/<b>joeBlow</b>/My Documents --> %HOMEPATH%
    /// </code></example>
    public string InsertHomePathMacro(string path)
    {
        if (String.IsNullOrEmpty(path))
        {
            return null;
        }

        string homePath = MyDocumentsPath.TrimEnd(new char[] { '\\' });
        if (path.StartsWith(homePath, StringComparison.OrdinalIgnoreCase))
        {
            string homePathMacro = HomePathMacro;
            path = Regex.Replace(path, Regex.Escape(homePath), homePathMacro, RegexOptions.IgnoreCase);
        }

        return path;
    }

    /// <summary>
    /// Removes macro for My Documents directory for the current user.
    /// </summary>
    /// <param name="path">A user specified path</param>
    /// <returns>Same string with the macro replaced by the user My Document directory</returns>
    public string RemoveHomePathMacro(string path)
    {
        if (String.IsNullOrEmpty(path))
        {
            return null;
        }

        string homePathMacro = HomePathMacro;
        if (path.StartsWith(homePathMacro, StringComparison.OrdinalIgnoreCase))
        {
            string homePath = MyDocumentsPath.TrimEnd(new char[] { '\\' });
            path = Regex.Replace(path, Regex.Escape(homePathMacro), homePath, RegexOptions.IgnoreCase);
        }

        return path;
    }

    /// <summary>
    /// Inserts %myPaths% macro into a file path for loading and saving the TLA files
    /// </summary>
    /// <param name="path">A user specified path</param>
    /// <param name="type">File path specifier</param>
    /// <returns>Same string with the macro inserted if installation in user's directory</returns>
    /// <remarks>Having a user based macro is more flexible than a fixed TLA directory path</remarks>
    public string InsertPathTypeMacro(string path, PathType type)
    {
        if (String.IsNullOrEmpty(path))
        {
            return null;
        }

        // The type's folder is resolved through the full user and global fallback, so the macro
        // stands for whatever folder is current for this user.
        string globalPath = DefaultUserPath(type).TrimEnd(new char[] { '\\' });
        if (path.StartsWith(globalPath, StringComparison.OrdinalIgnoreCase))
        {
            path = Regex.Replace(path, Regex.Escape(globalPath), PathTypeMacro(type), RegexOptions.IgnoreCase);
        }

        return path;
    }

    /// <summary>
    /// Replace %myPath% macro with the user's Default path in the path string
    /// </summary>
    /// <param name="path">The path to update</param>
    /// <param name="type">File path specifier</param>
    /// <returns>Path with the macro removed</returns>
    public string RemovePathTypeMacro(string path, PathType type)
    {
        if (String.IsNullOrEmpty(path))
        {
            return null;
        }

        // save the macro we will be removing
        String pathMacro = PathTypeMacro(type);

        if (path.StartsWith(pathMacro, StringComparison.OrdinalIgnoreCase))
        {
            // perform a case insensitive replacement
            string globalPath = DefaultUserPath(type).TrimEnd(new char[] { '\\' });
            path = Regex.Replace(path, Regex.Escape(pathMacro), globalPath, RegexOptions.IgnoreCase);
        }

        return path;
    }
    #endregion Defaults and macros 

    public bool ClearAllPaths(bool createBackup)
    {
        if (createBackup)
        {
            string oldPath = m_homePath + "TLA Paths.backup.xml";
            try
            {
                // Try to remove the old backup file, we want to generate a fresh one.
                if (File.Exists(oldPath))
                {
                    File.Delete(oldPath);
                }

                // rename the path file to the backup
                File.Move(m_xmlDocPath, oldPath);
            }
            catch (Exception)
            {
                return false;
            }
        }

        // The in-memory user paths are cleared before the document is rebuilt, so no stale user
        // value outlives the reset.
        m_userPaths.Clear();
        CreateDefaultXMLDocument();

        return true;
    }

    public bool ClearUserPaths()
    {
        m_userPaths.Clear();
        if (m_pathDocument.DocumentElement != null)
        {
            String name = Environment.UserName;
            // XPathLiteral quotes the user name, so a name containing an apostrophe still forms a
            // valid query.
            String path = String.Format("/PathConfig/PathSet[@type='User' and @name={0}]", XPathLiteral(name));
            XmlNode userPathSet = m_pathDocument.DocumentElement.SelectSingleNode(path);
            if (userPathSet != null)
            {
                XmlNode configNode = GetPathConfigNode(false);
                if (configNode != null)
                {
                    configNode.RemoveChild(userPathSet);
                    m_xmlDocModified = true;
                }
            }
        }

        return WriteXMLDocument();
    }

    #region Private (10) 

    private string LoadInstallationSetting(string valueName)
    {
        RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Zalrotor\TLA700");
        if (key == null)
        {
            return String.Empty;
        }

        // A missing value, or one that is not a string, becomes null here, and CleanPath turns
        // null into an empty string.
        string value = key.GetValue(valueName) as string;
        key.Close();
        return CleanPath(value);
    }

    private XmlNode GetPathConfigNode(bool createNode)
    {
        XmlNode node = null;
        if (m_pathDocument.DocumentElement != null)
        {
            string path = "/PathConfig";
            node = m_pathDocument.DocumentElement.SelectSingleNode(path);
        }

        if (node == null && createNode)
        {
            node = m_pathDocument.CreateElement("PathConfig");
            // The new element is appended to the document itself and so becomes the root element.
            m_pathDocument.AppendChild(node);
            m_xmlDocModified = true;
        }

        return node;
    }

    private XmlNode GetGlobalPathSetNode(bool createNode)
    {
        XmlNode node = null;
        if (m_pathDocument.DocumentElement != null)
        {
            string path = "/PathConfig/PathSet[@type='Global']";
            node = m_pathDocument.DocumentElement.SelectSingleNode(path);
        }

        if (node == null && createNode)
        {
            // Parents are created on demand, so requesting a spec node with create set builds the
            // whole PathConfig/PathSet chain.
            XmlNode parent = GetPathConfigNode(createNode);
            node = m_pathDocument.CreateElement("PathSet");
            parent.AppendChild(node);
            XmlAttribute type = m_pathDocument.CreateAttribute("type");
            type.Value = "Global";
            node.Attributes.Append(type);
            m_xmlDocModified = true;
        }

        return node;
    }

    private XmlNode GetGlobalPathSpecNode(PathType type, bool createNode)
    {
        XmlNode node = null;
        if (m_pathDocument.DocumentElement != null)
        {
            string path = String.Format("/PathConfig/PathSet[@type='Global']/PathSpec[@type='{0}']", type);
            node = m_pathDocument.DocumentElement.SelectSingleNode(path);
        }

        if (node == null && createNode)
        {
            XmlNode parent = GetGlobalPathSetNode(createNode);
            node = m_pathDocument.CreateElement("PathSpec");
            parent.AppendChild(node);
            XmlAttribute pathType = m_pathDocument.CreateAttribute("type");
            XmlAttribute pathPath = m_pathDocument.CreateAttribute("path");
            pathType.Value = type.ToString();
            // New spec nodes start with an empty path, so a caller that finds the node still has
            // to set the value.
            pathPath.Value = String.Empty;
            node.Attributes.Append(pathType);
            node.Attributes.Append(pathPath);
            m_xmlDocModified = true;
        }

        return node;
    }

    private XmlNode GetUserPathSetNode(bool createNode)
    {
        String name = Environment.UserName;
        XmlNode node = null;
        if (m_pathDocument.DocumentElement != null)
        {
            String path = String.Format("/PathConfig/PathSet[@type='User' and @name={0}]", XPathLiteral(name));
            node = m_pathDocument.DocumentElement.SelectSingleNode(path);
        }

        if (node == null && createNode)
        {
            XmlNode parent = GetPathConfigNode(createNode);
            node = m_pathDocument.CreateElement("PathSet");
            parent.AppendChild(node);
            XmlAttribute pathType = m_pathDocument.CreateAttribute("type");
            XmlAttribute pathName = m_pathDocument.CreateAttribute("name");
            pathType.Value = "User";
            pathName.Value = name;
            node.Attributes.Append(pathType);
            node.Attributes.Append(pathName);
            m_xmlDocModified = true;
        }

        return node;
    }

    private XmlNode GetUserPathSpecNode(PathType type, bool createNode)
    {
        XmlNode node = null;
        if (m_pathDocument.DocumentElement != null)
        {
            String name = Environment.UserName;
            String path = String.Format("/PathConfig/PathSet[@type='User' and @name={0}]/PathSpec[@type='{1}']", XPathLiteral(name), type);
            node = m_pathDocument.DocumentElement.SelectSingleNode(path);
        }

        if (node == null && createNode)
        {
            XmlNode parent = GetUserPathSetNode(createNode);
            node = m_pathDocument.CreateElement("PathSpec");
            parent.AppendChild(node);
            XmlAttribute pathType = m_pathDocument.CreateAttribute("type");
            XmlAttribute pathPath = m_pathDocument.CreateAttribute("path");
            pathType.Value = type.ToString();
            pathPath.Value = String.Empty;
            node.Attributes.Append(pathType);
            node.Attributes.Append(pathPath);
            m_xmlDocModified = true;
        }

        return node;
    }

    /// <summary>
    /// Quotes a value for use as a string literal inside an XPath expression.
    /// </summary>
    private static string XPathLiteral(string value)
    {
        if (value == null)
        {
            value = String.Empty;
        }
        // With no apostrophe, single quotes are enough. With an apostrophe but no double quote,
        // double quotes are used next.
        if (value.IndexOf('\'') < 0)
        {
            return "'" + value + "'";
        }
        if (value.IndexOf('"') < 0)
        {
            return "\"" + value + "\"";
        }
        // Used only when the value has both quote kinds. The value is split at each apostrophe,
        // and the apostrophes are re-added as double-quoted pieces. For example, ab'c"d becomes
        // concat('ab',"'",'c"d').
        return "concat('" + value.Replace("'", "',\"'\",'") + "')";
    }

    private bool WriteXMLDocument()
    {
        if (m_xmlDocModified && false == m_delayXMLWrite)
        {
            try
            {
                // Passing null as the encoding makes the writer use UTF-8 with no declared
                // encoding change. Indentation keeps the file readable by hand.
                using (XmlTextWriter writer = new XmlTextWriter(m_xmlDocPath, null))
                {
                    writer.Formatting = Formatting.Indented;
                    m_pathDocument.Save(writer);
                }
            }
            catch (Exception)
            {
                // A failed save leaves the in-memory document changed and the modified flag set,
                // so the next successful write still saves it.
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// This method creates a default XML document if not one is
    /// not already found during initialization.  Here we
    /// define what paths are going to be used if not defined previously
    /// </summary>
    private void CreateDefaultXMLDocument()
    {
        m_pathDocument.RemoveAll();

        XmlDeclaration decl = m_pathDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
        m_pathDocument.AppendChild(decl);

        XmlComment comment = m_pathDocument.CreateComment("TLA Default Paths");
        m_pathDocument.AppendChild(comment);

        // This suppresses the save that each GlobalPath call below would make, so the file is
        // written once after every type has been added.
        m_delayXMLWrite = true;

        PathType curType = PathType.SystemModuleFile;
        do
        {
            GlobalPath(curType, FactoryDefaultGlobalPath(curType));
            // This relies on the enum values being contiguous and UnknownFile being the last
            // value. Every type from SystemModuleFile (0) through SerialPath (17) gets a global
            // entry.
            curType++;
        } while (curType < PathType.UnknownFile);

        // The flag must be cleared before the final write, or WriteXMLDocument would skip saving.
        m_delayXMLWrite = false;

        WriteXMLDocument();
    }

    private string FactoryDefaultGlobalPath(PathType type)
    {
        string path;

        switch (type)
        {
            case PathType.SystemModuleFile:
                // Every factory default lies under the current user's Documents folder. The folder
                // is created here, so first use of a type makes it exist on disk.
                path = MyDocumentsPath + @"TLA\System Files\";
                break;
            case PathType.TriggerFile:
                path = MyDocumentsPath + @"TLA\Triggers\";
                break;
            case PathType.LaSignalSetupFile:
                path = MyDocumentsPath + @"TLA\Channels\";
                break;
            case PathType.SymbolFile:
                path = MyDocumentsPath + @"TLA\Symbols\";
                break;
            case PathType.FilterDefFile:
                path = MyDocumentsPath + @"TLA\Filters\";
                break;
            case PathType.SearchDefFile:
                path = MyDocumentsPath + @"TLA\Searches\";
                break;
            case PathType.DataExportFile:
                path = MyDocumentsPath + @"TLA\Export\";
                break;
            case PathType.StatisticsFile:
                path = MyDocumentsPath + @"TLA\Statistics\";
                break;
            case PathType.RepetitiveSaveFile:
                path = MyDocumentsPath + @"TLA\Repet Saves\";
                break;
            case PathType.RepetitiveExeFile:
                path = MyDocumentsPath;
                break;
            default:
                path = MyDocumentsPath;
                break;

        }

        // Create the directory if it does not already exist.
        if (!Directory.Exists(path))
        {
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception)
            {
                path = AddTrailingBackslash(Environment.CurrentDirectory);
            }
        }

        return path;
    }

    /// <summary>
    /// This method checks the validity of a given path string for
    /// modifying any path in the PathUtils object.  The path can
    /// be any valid path, and, if a relative path, it will be converted
    /// to an absolute path with the current working directory.
    /// </summary>
    /// <param name="path">
    /// The path to be made valid. This is an in-out parameter it can
    /// be modified by this routine if needed.
    /// </param>
    /// <returns>
    /// True of the path was valid, false is the path could not
    /// be modified to a valid path.
    /// </returns>
    private bool CheckValidPath(ref string path)
    {
        if (String.IsNullOrEmpty(path))
        {
            return false;
        }

        // A user encounters an annoying password prompt is they have
        // set a path to a network drive that is disconnected which cannot
        // be found.  As an idea, perhaps we can handle any/all network
        // related paths specially latter one.

        // First remove any home path macro, then try and find if the path
        // is a valid path.
        string realPath = RemoveHomePathMacro(path);
        path = realPath;
        // A path that is not an existing directory is treated as a file path, and its parent
        // folder is used instead. If the parent is also missing, the method returns false, and
        // callers keep their previous setting.
        if (false == Directory.Exists(realPath))
        {
            // The supplied path is not an existing directory therefore it is
            // probably a path to a file that does not yet exist.  System functions cannot handle
            // this case very well, but we want to initialize the path below
            // to what is being passed to us.  The Path object can pull off
            // the directory we want to initialize the UserPath to, so use that.

            string newDir = System.IO.Path.GetDirectoryName(path); // strip file name
            if (false == Directory.Exists(newDir))
            {
                // This path seems wrong (invalid) -- fall back on HomePath
                return false;
            }

            // We found the parent of the file name, so we can assume the file name
            // is valid.
            path = newDir;
        }

        // Any incoming path should end in a trailing backslash
        string returnPath = AddTrailingBackslash(path);
        path = returnPath;

        // Before returning the path and after appending a trailing backslash
        // insert any special paths here
        path = InsertHomePathMacro(returnPath);

        return true;
    }

    /// <summary>
    /// This utility routine appends a trailing backslash on the supplied path
    /// string for file type paths used by this class.
    /// </summary>
    /// <param name="path">The path that needs a trailing backslash. This is an in parameter only.
    /// </param>
    /// <returns>
    /// The modified path object with the trailing backslash.
    /// </returns>
    private string AddTrailingBackslash(string path)
    {
        // A null path (no stored value) stays null. An empty string becomes a single backslash.
        if (path != null && false == path.EndsWith(@"\"))
        {
            return path + @"\";
        }
        return path;
    }

    /// <summary>
    /// Strips back to back slashes that follow the leading slashes of a path name (usually network path provided with this class).
    /// This should be called once when processing input from an outside (messed up user) source prior
    /// to performing any requested function (e.g. GlobalPath or UserPath).
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    private string CleanPath(string path)
    {
        if (String.IsNullOrEmpty(path))
        {
            return String.Empty;
        }

        // "\\\\MarketingSite\\something" is invalid, but let's just "fix" it.
        // look for where the first non-slash char is (don't want to assume we
        // have a legal device... 'CON' etc.)
        int nextChar = 0;
        while (nextChar < path.Length)
        {
            // Leading backslashes are skipped and kept as they are, so a UNC prefix such as
            // \\server survives.
            if (path[nextChar] != '\\')
            {
                // found a non-slash
                break;
            }
            ++nextChar;
        }

        // A string made only of backslashes is returned unchanged.
        if (nextChar < path.Length) // check for path consisting of only slashes
        {
            // now copy the rest of the chars, dropping any back to back slashes
            int i = nextChar + 1;
            while (i < path.Length)
            {
                // After the prefix, a run of backslashes is cut to one. For example,
                // \\srv\\\dir becomes \\srv\dir.
                if (path[i - 1] == '\\' && '\\' == path[i])
                {
                    path = path.Remove(i - 1, 1);
                }
                else
                {
                    ++i;
                }
            }
        }

        return path;
    }

    #endregion Private methods 

    #region Macros 

    private string HomePathMacro
    {
        get { return "%HOMEPATH%"; }
    }

    private string TLASystemPathMacro
    {
        get { return "%TLASYSTEMPATH%"; }
    }

    private string SupportPathMacro
    {
        get { return "%TLASUPPORTPATH%"; }
    }

    private string LATriggersPathMacro
    {
        get { return "%TLATRIGGERPATH%"; }
    }

    private string SerialPathMacro
    {
        get { return "%TLASERIALPATH%"; }
    }

    private string TLAPathMacro
    {
        get { return "%TLAPATH%"; }
    }

    private string PathTypeMacro(PathType type)
    {
        // For example, PathType.TriggerFile gives "%TriggerFile%".
        return "%" + type + "%";
    }

    private int CurrentTlaPid
    {
        get
        {
            try
            {
                return Process.GetCurrentProcess().Id;
            }
            catch (Exception)
            {
                // If the id cannot be read, -1 is used, and the per-process folder becomes PID-1.
                return -1;
            }
        }
    }

    private List<int> OtherTlaPids
    {
        get
        {
            List<int> pidList = new List<int>();
            string curTlaName = String.Empty;
            int curPid = CurrentTlaPid;
            try
            {
                curTlaName = Process.GetCurrentProcess().ProcessName;
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return pidList;
            }

            try
            {
                // Matching is by executable name only, so any running process with the same name
                // protects its folder from cleanup.
                Process[] allTlaProcesses = Process.GetProcessesByName(curTlaName);
                for (int ii = 0; ii < allTlaProcesses.Length; ++ii)
                {
                    Process tlaProcess = allTlaProcesses[ii];
                    try
                    {
                        int id = tlaProcess.Id;
                        // The current process is skipped so that only other instances are
                        // returned.
                        if (id == curPid)
                        {
                            continue;
                        }
                        pidList.Add(id);
                    }
                    catch (Exception e)
                    {
                        Log.LogException(e);
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogException(e);
            }
            return pidList;
        }
    }
    #endregion

    #region TypeFlavorKey 
    /// <summary>
    /// This is used to create a key into a dictionary that defines what
    /// each path should be for each type and how it affects TLA based
    /// on the flavor of the function.
    /// </summary>
    private class TypeFlavorKey
    {
        PathType type;
        PathFlavor flavor;

        public TypeFlavorKey(PathType t, PathFlavor f)
        {
            type = t; flavor = f;
        }


        #region EqualityComparer 
        /// <summary>
        /// This class defines an equality operator for a PathType and PathFlavor 
        /// used as a key into a dictionary.
        /// </summary>
        public class EqualityComparer : IEqualityComparer<TypeFlavorKey>
        {
            public bool Equals(TypeFlavorKey x, TypeFlavorKey y)
            {
                // The key class does not override Equals, so the dictionary needs this comparer to
                // match two separately built keys with the same type and flavor.
                return (x.type == y.type && x.flavor == y.flavor);
            }

            public int GetHashCode(TypeFlavorKey x)
            {
                // Packs the type above the low byte and the flavor into it. For example,
                // TriggerFile (1) with Save (1) gives (1 << 8) | 1 = 257. Keys stay distinct as
                // long as the flavor is below 256.
                return ((int)x.type << 8) | (int)x.flavor;
            }

        }
        #endregion EqualityComparer 
    }
    #endregion TypeFlavorKey 

    public enum PathFlavor
    {
        Load = 0,
        Save = 1,
    }

    public enum PathType
    {
        SystemModuleFile = 0,
        TriggerFile = 1,
        LaSignalSetupFile = 2,
        SymbolFile = 3,
        FilterDefFile = 4,
        SearchDefFile = 5,
        DataExportFile = 6,
        StatisticsFile = 7,
        RepetitiveSaveFile = 8,
        RepetitiveExeFile = 9,
        VisaStub = 10,
        LogFiles = 11,
        ProblemReports = 12,
        FirmwareLogs = 13,
        TLAInstallPath = 14,
        SystemSupportFiles = 15,
        SystemFiles = 16,
        SerialPath = 17,
        UnknownFile = 18,
    }

    #region Dispose 

    /// <summary>
    /// This is a required part of any class that is a danger to MFC.
    /// </summary>
    /// <param name="Disposing"></param>
    protected virtual void Dispose(bool Disposing)
    {
    }

    public void Dispose()
    {
        // Nothing is released in Dispose(bool); the call only completes the standard pattern.
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion Dispose 
}
#endregion PathUtils 
