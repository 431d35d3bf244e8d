// Replacement for the camera addon AddonManagerLib. A camera is a ready drive laid out like an
// AVCHD card: clips in PRIVATE/AVCHD/BDMV/STREAM or AVCHD/BDMV/STREAM, photos under DCIM.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace AddonManagerLib {
    /// <summary>
    /// Treats each ready drive that has an AVCHD stream folder as a camera, and SearchFiles gathers
    /// its .MTS clips, plus JPGs under DCIM when photos are on, keeping only files newer than the
    /// stored write time when import-latest is set. SearchFiles needs EnumerateDevices and a
    /// selected index first, and it waits for any copy still running before it clears the lists.
    /// Each StartImportFile copies one file on a background thread that sets the completed and
    /// succeeded flags, and a name already in the save folder is listed as a duplicate instead.
    /// SaveSettings writes the save folder, the choice and the newest write time to a text file
    /// that the constructor reads back.
    /// </summary>
    public class MVImportAVCHDAddonClass : MVImportAVCHDAddon {
        private class Device {
            public string sName;
            public string sRoot;
            public string sStreamFolder;
        }

        // save folder, import-latest choice and newest imported write time, one a line
        private static readonly string s_sSettingsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AddonManagerLib", "ImportAVCHD.txt");

        private List<Device> m_Devices = new List<Device>();
        private UInt32 m_nSelectedDevice = 0;

        private string m_sSaveFolder = "";
        private bool m_bImportLatest = false;
        private bool m_bImportPhoto = false;

        // write time of the newest file imported, as stored, and as found by this import
        private DateTime m_LatestTime = DateTime.MinValue;
        private DateTime m_NewestTime = DateTime.MinValue;

        private List<string> m_Files = new List<string>();
        private List<string> m_ImportedFiles = new List<string>();
        private List<string> m_DuplicateFiles = new List<string>();

        // the copy runs on m_ImportThread; the flags are set when it ends
        private Thread m_ImportThread = null;
        private volatile bool m_bCompleted = false;
        private volatile bool m_bSucceeded = false;

        public MVImportAVCHDAddonClass() {
            if (File.Exists(s_sSettingsFile)) {
                string[] sLines = File.ReadAllLines(s_sSettingsFile);
                m_sSaveFolder = sLines[0];
                m_bImportLatest = bool.Parse(sLines[1]);
                m_LatestTime = new DateTime(long.Parse(sLines[2]), DateTimeKind.Utc);
            }
        }

        public void EnumerateDevices() {
            m_Devices.Clear();

            foreach (DriveInfo drive in DriveInfo.GetDrives()) {
                if (!drive.IsReady) {
                    continue;
                }

                string sRoot = drive.RootDirectory.FullName;
                string[] sStreamFolders = new string[] {
                    Path.Combine(sRoot, "PRIVATE", "AVCHD", "BDMV", "STREAM"),
                    Path.Combine(sRoot, "AVCHD", "BDMV", "STREAM")
                };

                foreach (string sStreamFolder in sStreamFolders) {
                    if (Directory.Exists(sStreamFolder)) {
                        Device device = new Device();
                        device.sName = (drive.VolumeLabel + " (" + sRoot + ")").Trim();
                        device.sRoot = sRoot;
                        device.sStreamFolder = sStreamFolder;
                        m_Devices.Add(device);
                        break;
                    }
                }
            }
        }

        public void GetDeviceCount(out UInt32 nCount) {
            nCount = (UInt32)m_Devices.Count;
        }

        public void GetDeviceNameAt(UInt32 nIndex, out string sDeviceName) {
            sDeviceName = m_Devices[(int)nIndex].sName;
        }

        public void SetSelectedDeviceByIndex(UInt32 nIndex) {
            m_nSelectedDevice = nIndex;
        }

        public void SetSaveFolder(string sSaveFolder) {
            m_sSaveFolder = sSaveFolder;
        }

        public void GetSaveFolder(out string sSaveFolder) {
            sSaveFolder = m_sSaveFolder;
        }

        public void SetImportLatest(bool bImportLatest) {
            m_bImportLatest = bImportLatest;
        }

        public void GetImportLatest(out bool bImportLatest) {
            bImportLatest = m_bImportLatest;
        }

        public void SetImportPhoto(bool bImportPhoto) {
            m_bImportPhoto = bImportPhoto;
        }

        public void SearchFiles() {
            // a copy still running from a cancelled import ends before the lists are cleared
            if (m_ImportThread != null) {
                m_ImportThread.Join();
            }

            m_Files.Clear();
            m_ImportedFiles.Clear();
            m_DuplicateFiles.Clear();
            m_NewestTime = m_LatestTime;

            Device device = m_Devices[(int)m_nSelectedDevice];
            List<string> sFound = new List<string>(Directory.GetFiles(device.sStreamFolder, "*.MTS"));

            string sPhotoFolder = Path.Combine(device.sRoot, "DCIM");
            if (m_bImportPhoto && Directory.Exists(sPhotoFolder)) {
                sFound.AddRange(Directory.GetFiles(sPhotoFolder, "*.JPG", SearchOption.AllDirectories));
            }

            foreach (string sFile in sFound) {
                if (!m_bImportLatest || File.GetLastWriteTimeUtc(sFile) > m_LatestTime) {
                    m_Files.Add(sFile);
                }
            }
        }

        public void GetFilesCount(out UInt32 nCount) {
            nCount = (UInt32)m_Files.Count;
        }

        public void StartImportFile(UInt32 nIndex) {
            string sSource = m_Files[(int)nIndex];
            string sTarget = Path.Combine(m_sSaveFolder, Path.GetFileName(sSource));

            m_bCompleted = false;
            m_bSucceeded = false;

            m_ImportThread = new Thread(() => ImportFile(sSource, sTarget));
            m_ImportThread.IsBackground = true;
            m_ImportThread.Start();
        }

        private void ImportFile(string sSource, string sTarget) {
            try {
                // a name already in the save folder is not copied again
                if (File.Exists(sTarget)) {
                    m_DuplicateFiles.Add(Path.GetFileName(sTarget));
                }
                else {
                    File.Copy(sSource, sTarget);
                }

                DateTime writeTime = File.GetLastWriteTimeUtc(sSource);
                if (writeTime > m_NewestTime) {
                    m_NewestTime = writeTime;
                }

                m_ImportedFiles.Add(sTarget);
                m_bSucceeded = true;
            }
            catch (Exception) {
                // a path too long, the card removed
                m_bSucceeded = false;
            }

            m_bCompleted = true;
        }

        public void IsImportCompleted(out bool bCompleted) {
            bCompleted = m_bCompleted;
        }

        public void IsImportSucceeded(out bool bSucceeded) {
            bSucceeded = m_bSucceeded;
        }

        public void GetImportedFilesCount(out UInt32 nCount) {
            nCount = (UInt32)m_ImportedFiles.Count;
        }

        public void GetImportedFileAt(UInt32 nIndex, out string sFile) {
            sFile = m_ImportedFiles[(int)nIndex];
        }

        public void CheckDuplicateFile(out bool bDuplicated) {
            bDuplicated = m_DuplicateFiles.Count > 0;
        }

        public void GetDuplicateFileMessage(out string sMessage) {
            sMessage = "These files are already in the save folder and were not copied again: "
                + string.Join(", ", m_DuplicateFiles) + ".";
        }

        public void SaveSettings() {
            m_LatestTime = m_NewestTime;

            Directory.CreateDirectory(Path.GetDirectoryName(s_sSettingsFile));
            File.WriteAllLines(s_sSettingsFile, new string[] {
                m_sSaveFolder, m_bImportLatest.ToString(), m_LatestTime.Ticks.ToString()
            });
        }
    }
}
