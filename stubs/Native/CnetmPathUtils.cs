// Stands in for the native host application: its kinds of file paths, as the managed PathUtils knows them.

public unsafe struct CnetmPathUtils
{
    public enum PathType
    {
        pathSystemModuleFile,
        pathTriggerFile,
        pathLASignalSetupFile,
        pathSymbolFile,
        pathFilterDefFile,
        pathSearchDefFile,
        pathDataExportFile,
        pathStatisticsFile,
        pathRepetitiveSaveFile,
        pathRepetitiveExeFile,
        pathVisaStub,
        pathLogFiles,
        pathProblemReports,
        pathFirmwareLogs,
        pathSystemSupportFiles,
        pathSystemFiles,
        pathTLAInstallPath,
        pathSerialPath,
    }

    public enum PathFlavor
    {
        pflLoad,
        pflSave,
    }
}
