// Host example: does the host program's part in showing the import window and reading its result.
using System;
using System.Windows;

using ImportAVCHDDll;

namespace ImportAVCHDExample {
    public static class Program {
        [STAThread]
        public static void Main() {
            // the window reads its dialog style from Application.Current.Resources
            Application app = new Application();

            ImportAVCHDWindow window = new ImportAVCHDWindow();
            window.ShowWindow();

            if (window.GetImportFlag()) {
                string sDeviceName;
                window.GetDeviceName(out sDeviceName);
                Console.WriteLine(sDeviceName);

                int nCount = window.GetImportedFilesCount();
                for (int i = 0; i < nCount; i++) {
                    string sFile = "";
                    window.GetImportedFileAt(i, ref sFile);
                    Console.WriteLine(sFile);
                }
            }
        }
    }
}
