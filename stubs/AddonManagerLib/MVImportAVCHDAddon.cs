// Replacement for the camera addon AddonManagerLib: the interface that ImportAVCHDDll drives.
using System;

namespace AddonManagerLib {
    /// <summary>
    /// Camera addon calls: list and select a device, set options, search files, copy each by index,
    /// read results.
    /// </summary>
    public interface MVImportAVCHDAddon {
        void EnumerateDevices();
        void GetDeviceCount(out UInt32 nCount);
        void GetDeviceNameAt(UInt32 nIndex, out string sDeviceName);
        void SetSelectedDeviceByIndex(UInt32 nIndex);

        void SetSaveFolder(string sSaveFolder);
        void GetSaveFolder(out string sSaveFolder);
        void SetImportLatest(bool bImportLatest);
        void GetImportLatest(out bool bImportLatest);
        void SetImportPhoto(bool bImportPhoto);

        void SearchFiles();
        void GetFilesCount(out UInt32 nCount);

        void StartImportFile(UInt32 nIndex);
        void IsImportCompleted(out bool bCompleted);
        void IsImportSucceeded(out bool bSucceeded);

        void GetImportedFilesCount(out UInt32 nCount);
        void GetImportedFileAt(UInt32 nIndex, out string sFile);
        void CheckDuplicateFile(out bool bDuplicated);
        void GetDuplicateFileMessage(out string sMessage);

        void SaveSettings();
    }
}
