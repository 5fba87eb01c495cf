// Stands in for the native host application: the acquisition modes of an LA storage.

public enum JmStorageAcqMode
{
    JmStorageAcqModeNormal = 0,
    JmStorageAcqModeViolation = 3,
}
