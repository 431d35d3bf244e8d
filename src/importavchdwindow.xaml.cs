/*
 * Lets the user pick a connected camera device and a save folder, then copies the device's files
 * one at a time through the import addon while a modal progress dialog is shown. OnOK pushes the
 * choices to the addon, searches for files and starts a 200 ms DispatcherTimer. Each UpdateTimer
 * tick then either starts the next file, polls the one running, or finishes. Progress lives in
 * shared fields between ticks: the counter, file count, in-progress, error and sleep flags. After
 * a finished copy the imported paths are stored and the import flag set, which the host reads
 * through GetImportFlag, GetImportedFilesCount, GetImportedFileAt and GetDeviceName once
 * ShowWindow returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Resources;
using System.IO;
using System.Globalization;

using ImportAVCHDDll.Properties;

using Microsoft.Win32;
using System.Runtime.CompilerServices;

using AddonManagerLib;
using Forms = System.Windows.Forms;

namespace ImportAVCHDDll {
    /// <summary>
    /// Interaction logic for importavchdwindow.xaml
    /// </summary>
    public partial class ImportAVCHDWindow : Toolbox.Dialog {
        /// <summary>
        /// Created in InitEngine, which the constructor runs before any handler can fire; every
        /// later step goes through this object.
        /// </summary>
        private MVImportAVCHDAddon m_ImportCameraAddon = null;
        /// <summary>
        /// Replaced by SetupBlockingProgressBar on each OK; UpdateTimer checks its IsCancelled on
        /// every tick.
        /// </summary>
        private Toolbox.BlockingProgressBar m_ProgressBar;

        /// <summary>
        /// Built only when the copy loop ends. OnOK only nulls its entries and keeps its length,
        /// until the next finished copy replaces it.
        /// </summary>
        private string[] m_sFileArray = null;

        /// <summary>
        /// Index of the next file to start; after a completion it equals the number of files
        /// finished.
        /// </summary>
        private UInt32 m_lCounter = 0;
        /// <summary>
        /// Set from GetFilesCount in OnOK; zeroed on cancel, failure or finish.
        /// </summary>
        private UInt32 m_lFileCount = 0;

        /// <summary>
        /// Set true only at the end of the copy loop in UpdateTimer; OnCancel sets it false.
        /// </summary>
        private bool m_bImportFlag = false;

        /// Flag to stop import as error occurred
        private bool m_bErrorImport = false;

        // timer
        private DispatcherTimer m_timer = new DispatcherTimer();
        /// <summary>
        /// Modal host for m_ProgressBar; UpdateTimer closes it on cancel, failure or completion,
        /// which ends the ShowDialog call in OnOK.
        /// </summary>
        private Toolbox.Dialog m_ProgressDialog;

        /// <summary>
        /// While suspended, a tick stops the timer and sets m_bNeedResumeCopy, and
        /// Power_SystemResuming restarts the timer.
        /// </summary>
        private bool m_bSleepMode = false;
        private bool m_bNeedResumeCopy = false;

        // Variable to save current connected device name
        private string m_sCurDeviceName = Properties.Resources.ImportAVCHDDlltxtDeviceName;
        
        /// <summary>
        /// True from StartImportFile until the tick that sees IsImportCompleted; it decides whether
        /// a tick polls or starts a file.
        /// </summary>
        private bool m_bImportingInProgress = false;

        /// <summary>
        /// The wait dialog goes up before InitEngine so it is visible while the addon enumerates
        /// devices; ImportAVCHDWin_ContentRendered closes it.
        /// </summary>
        public ImportAVCHDWindow() {
            InitializeComponent();

            this.PopupWaitDialog(Properties.Resources.ImportAVCHDDllWndTitle, Properties.Resources.ImportAVCHDDllWaitDialogMessage);

            InitEngine();
            SetupTimer();
        }

        public void ShowWindow() {
            ShowDialog();
        }

        public void SetResourcesCulture(CultureInfo ci) {
            Properties.Resources.Culture = ci;
        }

        public bool GetImportFlag() {
            return m_bImportFlag;
        }

        /// <summary>
        /// Reports the length of the last stored list, or 0 before any copy has finished.
        /// </summary>
        public int GetImportedFilesCount() {
            if (null == m_sFileArray) {
                return 0;
            }

            return m_sFileArray.GetLength(0);
        }

        /// <summary>
        /// Out-of-range or missing list returns false and leaves sFile unchanged.
        /// </summary>
        public bool GetImportedFileAt(int nIndex, ref string sFile) {
            if (null == m_sFileArray || nIndex < 0 || nIndex >= m_sFileArray.GetLength(0)) {
                return false;
            }

            sFile = m_sFileArray[nIndex];

            return true;
        }

        public void GetDeviceName(out string sDeviceName) {
            sDeviceName = m_sCurDeviceName;
        }

        /// <summary>
        /// An empty saved folder shows placeholder text, which OnOK rejects unless it names an
        /// existing directory.
        /// </summary>
        private void InitEngine() {
            m_ImportCameraAddon = new MVImportAVCHDAddonClass();

            string sSaveFolder = "";
            m_ImportCameraAddon.GetSaveFolder(out sSaveFolder);
            if ("" == sSaveFolder) {
                txtSaveFolder.Text = Properties.Resources.ImportAVCHDDlltxtSaveFolderText;
            }
            else {
                txtSaveFolder.Text = sSaveFolder;
            }

            bool bImportLatest;
            m_ImportCameraAddon.GetImportLatest(out bImportLatest);
            chkImportLatest.IsChecked = bImportLatest;

            RefreshDevices();
        }

        private void RefreshDevices() {
            cboDeviceList.Items.Clear();

            m_ImportCameraAddon.EnumerateDevices();

            // get device count
            UInt32 nDevice = 0;
            m_ImportCameraAddon.GetDeviceCount(out nDevice);

            // Example: with 3 devices where index 1 has no name, the list holds items tagged 0 and
            // 2, then "Select device".
            for (UInt32 i = 0; i < nDevice; i++) {
                string sDeviceName = "";
                m_ImportCameraAddon.GetDeviceNameAt(i, out sDeviceName);

                if (sDeviceName == "") {
                    continue;
                }

                ComboBoxItem cboItem = new ComboBoxItem();
                cboItem.Content = sDeviceName;
                // The addon's device index, as unnamed devices leave gaps in the list.
                cboItem.Tag = i;
                cboDeviceList.Items.Add(cboItem);
            }

            // add "Select device" as last item
            // "Select device" is always the last item. So a count of 1 in OnOK means no device was
            // listed, and selecting the last index means none was chosen.
            ComboBoxItem cboLast = new ComboBoxItem();
            cboLast.Content = Properties.Resources.ImportAVCHDDllcboxitem2Content;
            cboDeviceList.Items.Add(cboLast);

            // now select last item which is "Select device"
            cboDeviceList.SelectedIndex = cboDeviceList.Items.Count - 1;
        }

        /// <summary>
        /// Each validation failure shows a message and returns, leaving this window open. All
        /// settings are pushed to the addon before SearchFiles is called.
        /// </summary>
        private void OnOK(object sender, RoutedEventArgs e) {
            if (cboDeviceList.Items.Count == 1) {
                MessageBox.Show(Properties.Resources.ImportAVCHDDllNoDeviceMessage, Properties.Resources.GetMvAppTitle());
                return;
            }

            if ((cboDeviceList.Items.Count - 1) == cboDeviceList.SelectedIndex) {
                MessageBox.Show(Properties.Resources.ImportAVCHDDllNoSelectMessage, Properties.Resources.GetMvAppTitle());
                return;
            }

            string sSaveFolder = txtSaveFolder.Text;

            if (!Directory.Exists(sSaveFolder)) {
                MessageBox.Show(Properties.Resources.ImportAVCHDDllInvalidPathMessage, Properties.Resources.GetMvAppTitle());
                return;
            }

            m_ImportCameraAddon.SetSaveFolder(sSaveFolder);

            // The addon's device index is kept in the selected item's Tag.
            UInt32 nDeviceIndex = (UInt32)((ComboBoxItem)cboDeviceList.SelectedItem).Tag;
            m_ImportCameraAddon.SetSelectedDeviceByIndex(nDeviceIndex);

            ComboBoxItem cboi = cboDeviceList.SelectedItem as ComboBoxItem;
            m_sCurDeviceName = cboi.Content.ToString();

            bool bImportLatest, bIncludePhotos;
            bImportLatest = (bool)chkImportLatest.IsChecked;
            m_ImportCameraAddon.SetImportLatest(bImportLatest);

            bIncludePhotos = (bool)chkIncludePhotos.IsChecked;
            m_ImportCameraAddon.SetImportPhoto(bIncludePhotos);

            m_ImportCameraAddon.SearchFiles();

            UInt32 nCount = 0;
            m_ImportCameraAddon.GetFilesCount(out nCount);

            // With nothing to copy the timer is never started and the window stays open.
            if (0 == nCount) {
                MessageBox.Show(Properties.Resources.ImportAVCHDDllNoNewPicsMessage, Properties.Resources.GetMvAppTitle());
                return;
            }

            if (null != m_sFileArray) {
                int nFileCount = m_sFileArray.GetLength(0);
                if (nFileCount > 0) {
                    Array.Clear(m_sFileArray, 0, nFileCount);
                }

            }

            m_lFileCount = nCount;
            m_lCounter = 0;
            m_bErrorImport = false;

            SetupBlockingProgressBar(Properties.Resources.ImportAVCHDDllAddingMediaProgressMessage);

            // ShowDialog blocks until UpdateTimer closes the progress dialog, and the timer ticks
            // keep running on the dispatcher meanwhile; by then this window may already be closed
            // too.
            m_timer.Start();
            m_ProgressDialog.ShowDialog();
        }

        private void OnCancel(object sender, RoutedEventArgs e) {
            m_bImportFlag = false;
            Close();
        }

        private void OnRefreshList(object sender, RoutedEventArgs e) {
            RefreshDevices();
        }

        /// <summary>
        /// The browser opens on the current path only if it already exists.
        /// </summary>
        private void OnBrowse(object sender, RoutedEventArgs e) {
            Forms.FolderBrowserDialog fbd = new Forms.FolderBrowserDialog();
            fbd.ShowNewFolderButton = true;
            fbd.Description = Properties.Resources.ImportAVCHDDllBrowseFolderDialogDesc;

            if (Directory.Exists(txtSaveFolder.Text)) {
                fbd.SelectedPath = txtSaveFolder.Text;
            }

            if (fbd.ShowDialog() == Forms.DialogResult.OK) {
                txtSaveFolder.Text = fbd.SelectedPath;
            }
        }

        /// <summary>
        /// Builds a fresh dialog and bar on every call, centred on this window.
        /// </summary>
        private void SetupBlockingProgressBar(string sLabel) {
            if (m_ProgressDialog != null) {
                m_ProgressDialog = null;
            }

            if (m_ProgressBar != null) {
                m_ProgressBar = null;
            }

            m_ProgressDialog = new Toolbox.Dialog();
            m_ProgressDialog.Owner = this;

            m_ProgressDialog.Style = (Style)Application.Current.Resources["DialogWindowStyle"];

            m_ProgressDialog.Title = Properties.Resources.ImportAVCHDDllWndTitle;
            m_ProgressDialog.SizeToContent = SizeToContent.WidthAndHeight;
            m_ProgressDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            m_ProgressDialog.ResizeMode = System.Windows.ResizeMode.NoResize;

            m_ProgressBar = new Toolbox.BlockingProgressBar();
            m_ProgressDialog.Content = m_ProgressBar;

            m_ProgressBar.SetProgressLabel(sLabel);
        }

        /// <summary>
        /// Each tick stops the timer and restarts it only if work remains, so ticks never overlap
        /// and not restarting ends the loop.
        /// </summary>
        private void SetupTimer() {
            m_timer.Tick += new EventHandler(UpdateTimer);
            m_timer.Interval = new TimeSpan(0, 0, 0, 0, 200);
        }

        private void Power_SystemSuspending(object sender, RoutedEventArgs e) {
            m_bSleepMode = true;
        }

        private void Power_SystemResuming(object sender, RoutedEventArgs e) {
            m_bSleepMode = false;

            if (m_bNeedResumeCopy == true) {
                m_timer.Start();

                m_bNeedResumeCopy = false;
            }
        }

        /// <summary>
        /// Example with 2 files: tick starts file 0; ticks poll until it completes, counter becomes
        /// 1 and the bar reads 0.5; next tick starts file 1; on completion counter is 2; the
        /// following tick takes the end path.
        /// </summary>
        private void UpdateTimer(object sender, EventArgs e) {
            m_timer.Stop();

            if (m_bSleepMode == true) {
                m_bNeedResumeCopy = true;
                return;
            }

            // Cancel closes only the progress dialog; the import flag is untouched and this window
            // stays open.
            if (m_ProgressBar.IsCancelled) {
                m_lFileCount = 0;
                m_lCounter = 0;
                m_bImportingInProgress = false;

                m_ProgressDialog.Close();

                return;
            }

            if (m_bImportingInProgress) {
                bool bCompleted = false;
                m_ImportCameraAddon.IsImportCompleted(out bCompleted);
                if (bCompleted) {
                    m_bImportingInProgress = false;
                    m_lCounter++;

                    //When import a file path length > 256, this function will return fail
                    bool bSuccess = true;
                    m_ImportCameraAddon.IsImportSucceeded(out bSuccess);
                    if (bSuccess) {
                        // Fraction from 0 to 1, e.g. 3 of 4 files gives 0.75.
                        double dPercent = (double)m_lCounter / m_lFileCount;

                        // change progress label
                        string sCopiedFile = "";
                        // The counter was already incremented, so counter - 1 indexes the file
                        // just finished.
                        m_ImportCameraAddon.GetImportedFileAt(m_lCounter - 1, out sCopiedFile);
                        // Keeps only the text after the last backslash; with none the whole string
                        // is kept.
                        int nPos = sCopiedFile.LastIndexOf("\\");
                        if (nPos >= 0) {
                            sCopiedFile = sCopiedFile.Substring(nPos + 1);
                        }
                        string sProgressText = Properties.Resources.ImportAVCHDDllAddingMediaNumMessageFormat(m_lCounter, m_lFileCount, sCopiedFile);
                        m_ProgressBar.SetProgressLabel(sProgressText);
                        m_ProgressBar.SetProgressBarValue(dPercent);
                    }
                    else {
                        // On failure the user is told to reconnect, the counters reset and the
                        // progress dialog closes; the timer is not restarted and this window stays
                        // open.
                        m_bErrorImport = true;
                        MessageBox.Show(Properties.Resources.ImportAVCHDDllCameraReconnectDeviceMessage, Properties.Resources.GetMvAppTitle());
                        m_lFileCount = 0;
                        m_lCounter = 0;
                        m_ProgressDialog.Close();
                        return;
                    }
                }
                // Restarted whether or not the file completed, so the next tick polls again or
                // starts the next file.
                m_timer.Start();
                return;
            }

            // Starts the file at the current index; its completion is seen on a later tick.
            if (m_lCounter < m_lFileCount && !m_bErrorImport) {
                m_ImportCameraAddon.StartImportFile(m_lCounter);
                m_bImportingInProgress = true;
                m_timer.Start();
                return;
            }

            // end of copying
            if (!m_bErrorImport) {
                /// Save settings for next import
                m_ImportCameraAddon.SaveSettings();
            }

            // check file duplicate
            bool bDuplicated = false;
            // The duplicate message text comes from the addon and is shown as is.
            m_ImportCameraAddon.CheckDuplicateFile(out bDuplicated);
            if (bDuplicated) {
                string sDuplicatedMessage = "";
                m_ImportCameraAddon.GetDuplicateFileMessage(out sDuplicatedMessage);
                MessageBox.Show(sDuplicatedMessage, Properties.Resources.GetMvAppTitle());
            }

            // save file names
            UInt32 nFileCount = 0;
            // The list is rebuilt only when the addon reports imported files; otherwise the
            // earlier array stays.
            m_ImportCameraAddon.GetImportedFilesCount(out nFileCount);

            if (nFileCount > 0) {
                m_sFileArray = new string[nFileCount];
                for (UInt32 i = 0; i < nFileCount; i++) {
                    string sImportedFile = "";
                    m_ImportCameraAddon.GetImportedFileAt(i, out sImportedFile);

                    m_sFileArray[i] = sImportedFile;
                }
            }

            // finish of copy
            m_lFileCount = 0;
            m_lCounter = 0;

            m_ProgressDialog.Close();

            // Set before Close so the host reads success after ShowWindow returns.
            m_bImportFlag = true;

            Close();
        }

        /// <summary>
        /// Runs after this window first renders, replacing the wait state set by PopupWaitDialog.
        /// </summary>
        private void ImportAVCHDWin_ContentRendered(object sender, EventArgs e) {
            this.CloseWaitDialog();
        }

        private Toolbox.Dialog waitDialog = null;
        /// <summary>
        /// Disables this window and shows wait cursors until CloseWaitDialog undoes both; the
        /// dialog is modeless, so the constructor continues.
        /// </summary>
        private void PopupWaitDialog(string title, string message) {
            waitDialog = new Toolbox.Dialog();
            waitDialog.Style = (Style)Application.Current.Resources["DialogWindowStyle"];
            waitDialog.SizeToContent = SizeToContent.Width;

            TextBlock textBlock = new TextBlock();
            waitDialog.Title = title;
            textBlock.Text = message;
            textBlock.Margin = new Thickness(20.0);
            waitDialog.Content = textBlock;

            waitDialog.Height = 100.0;
            waitDialog.MinWidth = 180.0;

            this.IsEnabled = false;
            waitDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            this.Cursor = Cursors.Wait;
            waitDialog.Cursor = Cursors.Wait;

            waitDialog.Loaded += new RoutedEventHandler(waitDialog_Loaded);

            waitDialog.Show();
        }

        /// <summary>
        /// Looks up the part named gridPathClose through this window's template, with the wait
        /// dialog as templated parent, and collapses it when found.
        /// </summary>
        private void waitDialog_Loaded(object sender, RoutedEventArgs e) {
            Grid gridPathClose = this.Template.FindName("gridPathClose", (sender as Toolbox.Dialog)) as Grid;
            if (null != gridPathClose) {
                gridPathClose.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Needs PopupWaitDialog to have run first, as waitDialog is otherwise null.
        /// </summary>
        private void CloseWaitDialog() {
            this.IsEnabled = true;
            this.Cursor = Cursors.Arrow;
            waitDialog.Cursor = Cursors.Arrow;
            waitDialog.Close();
        }
    }
}
