/*
 * Runs a one-shot installer dialog. A license key typed into the box starts InstallPress, either
 * from the Install button or from Enter. InstallPress switches the form to its progress layout and
 * hands the work to DoWork on a thread-pool task. DoWork checks the key through the API
 * communicator, fetches the latest release, creates an install folder, downloads and unpacks the
 * ZIP, writes an encrypted connection file through CentralServer, adds a desktop shortcut and
 * exits the process. Worker updates reach the controls through Invoke, BeginInvoke or a
 * Progress<int> built on the UI thread.
 */
using IWshRuntimeLibrary;
using RalmeTra.Communicators;
using RalmeTra.Extensions;
using RalmeTra.Helpers;
using RalmeTra.Identity;
using RalmeTra.Models;
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RalmeTra
{
    public partial class MainForm : Form
    {
        #region Private Fields
        /// <summary>
        /// These are the form heights in pixels for the input layout (MinSize) and the progress
        /// layout (MaxSize), and ControllLoadingItems applies them.
        /// </summary>
        private const int MinSize = 110;
        private const int MaxSize = 170;
        /// <summary>
        /// It is built once in the constructor over a TokenDownloader, and DoWork uses it for the
        /// license check, the version lookup and the download.
        /// </summary>
        private readonly IApiCommunicator _apiCommunicator;
        #endregion

        #region Public Properties
        /// <summary>
        /// This property is write-only. DoWork sets it from a thread-pool thread, so the text goes
        /// through Invoke, which waits until the UI thread has applied it.
        /// </summary>
        public string CurrentStep
        {
            set
            {
                if (LblSteps.InvokeRequired)
                {
                    LblSteps.Invoke((MethodInvoker)(() =>
                    {
                        LblSteps.Text = value;
                    }));
                }
            }
        }
        /// <summary>
        /// This property is write-only. A null or blank message shows nothing, and any other text
        /// opens a modal error box.
        /// </summary>
        public string ErrorMessage
        {

            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                    MessageBox.Show(value, "Loading error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region Constructors
        public MainForm()
        {
            InitializeComponent();

            // The form starts in the input layout, short with the progress row hidden. The
            // designer leaves Install disabled until TbLicense has text.
            ControllLoadingItems(false);
            ITokenDownloader tokenDownloader = new TokenDownloader();
            _apiCommunicator = new ApiCommunicator(tokenDownloader);
        }
        #endregion

        #region Button Events
        private void BtnInstall_Click(object sender, EventArgs e)
        {
            InstallPress();
        }

        /// <summary>
        /// This runs on the UI thread and reads the trimmed key, then passes the rest to DoWork on
        /// a task so the form stays responsive. The task is not awaited, because DoWork catches its
        /// own exceptions.
        /// </summary>
        private void InstallPress()
        {

            ControllLoadingItems(true);
            string licenseKey = TbLicense.Text.Trim();

            // DoWork reports the values 1 to 10, one per step, so the bar reaches 10 of 14 before
            // the process exits.
            PbSteps.Maximum = 14;
            PbSteps.Step = 1;

            // It is created on the UI thread so that it captures that thread's synchronization
            // context, and each Report then sets PbSteps.Value there.
            var progress = new Progress<int>(v =>
            {
                PbSteps.Value = v;
            });

            // Run the task asynchronously:
            Task.Run(async () => await DoWork(progress, licenseKey));
        }
        #endregion

        #region Progress
        /// <summary>
        /// The steps run in order and each builds on earlier results. dbInfo picks the folder and
        /// fills the connection file, and release names the download. On success the method ends in
        /// Environment.Exit, so control never returns to the form.
        /// </summary>
        public async Task DoWork(IProgress<int> progress, string licenseKey)
        {
            try
            {
                int progressValue = 1;

                CurrentStep = "Started";

                progress?.Report(progressValue++);

                // Do first API call to check if license is valid
                CurrentStep = "Checking if license is valid";
                progress?.Report(progressValue++);

                // The company, database and server fields of the result feed GetFolderLocation and
                // the CentralServer written below.
                DatabaseConnectionInfo dbInfo = await _apiCommunicator.CheckIfLicenseIsValidAsync(licenseKey);

                CurrentStep = "Getting latest version info";
                progress?.Report(progressValue++);

                Release release = await _apiCommunicator.GetLatestVersion(15, 1);


                CurrentStep = "Creating folder where to install";
                progress?.Report(progressValue++);

                string directoryName = GetFolderLocation(dbInfo);

                CurrentStep = $"Downloading to {directoryName}. This can take a bit.";
                progress?.Report(progressValue++);

                // The ZIP is saved in the install folder under the release's file name. The
                // returned path is the one used for extraction and deletion.
                string zipFileLocationWithName = await  _apiCommunicator.DownloadZipFromCentralAsync(release.buildId, directoryName + Path.DirectorySeparatorChar+release.releaseFileName);

                CurrentStep = "Extracting...";
                progress?.Report(progressValue++);

                ExtractZip(zipFileLocationWithName);

                CurrentStep = "Deleting ZIP file";
                progress?.Report(progressValue++);

                if (File.Exists(zipFileLocationWithName))
                    File.Delete(zipFileLocationWithName);

                CurrentStep = "Creating connection data";
                progress?.Report(progressValue++);

                // CentralServer.WriteConfig opens a StreamWriter, which cannot create missing
                // folders, so Data must exist before the file is written.
                if (!Directory.Exists(directoryName + Path.DirectorySeparatorChar + "Data"))
                {
                    Directory.CreateDirectory(directoryName + Path.DirectorySeparatorChar + "Data");
                }

                // This uses the parameterless constructor, which reads no file and runs no
                // registry query.
                CentralServer srv = new CentralServer
                {
                    Name = dbInfo.ServerLocation,
                    DatabaseName = dbInfo.DatabaseName,
                    LoginName = dbInfo.UserName
                };

                // The password from the API is decrypted with the fixed key and held in plain
                // form. XML serialization encrypts it again through the LoginPWD property.
                srv.SetloginPWD(DatabaseConnectionHelper.Decrypt(dbInfo.DatabasePassword));
                srv.Filename = directoryName + Path.DirectorySeparatorChar + @"Data\compucash.con";
                // WriteConfig reports failure as false instead of throwing, so the failure is
                // turned into an exception here to reach the catch.
                if (!srv.WriteConfig())
                    throw new InvalidOperationException("Connection data could not be written");

                string exeLocation = directoryName + Path.DirectorySeparatorChar + "DALNORENLiides.exe";

                CurrentStep = "Creating shortcut";
                progress?.Report(progressValue++);

                // CreateShortcut skips the shortcut silently when no file exists at exeLocation.
                MakeShortcutsToDesktop(exeLocation);

                CurrentStep = "Closing program";
                progress?.Report(progressValue++);

                Environment.Exit(0);
            }
            catch (Exception ex)
            {

                // The catch runs off the UI thread, so this restores the input layout through
                // BeginInvoke and the user can retry.
                ControllLoadingItems(false);
                ErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// The shortcut is named after the install folder. For
        /// C:\cc4000\DALNORENLiides_Nord\DALNORENLiides.exe it writes DALNORENLiides_Nord.lnk to
        /// the desktop.
        /// </summary>
        private void MakeShortcutsToDesktop(string pathToExe)
        {

            string desktopLocation = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            string folderBelongsTo = Path.GetDirectoryName(pathToExe);

            if (string.IsNullOrWhiteSpace(folderBelongsTo))
                return;
            DirectoryInfo dir = new DirectoryInfo(folderBelongsTo);

            string shortcutLocation = string.Format(@"{0}{1}{2}.lnk", desktopLocation, Path.DirectorySeparatorChar, dir.Name);

            CreateShortcut(shortcutLocation, pathToExe);
        }

        /// <summary>
        /// The .lnk is built through the Windows Script Host COM object. Nothing is saved when the
        /// cast fails or the target file is missing.
        /// </summary>
        private void CreateShortcut(string linkPath, string targetPath)
        {
            // https://stackoverflow.com/a/14632840


            WshShell shell = new WshShell();
            IWshShortcut link = shell.CreateShortcut(linkPath) as IWshShortcut;

            if (link == null || !File.Exists(targetPath))
                return;

            link.TargetPath = targetPath;
            link.WorkingDirectory = Path.GetDirectoryName(targetPath);
            link.Save();
        }

        /// <summary>
        /// When isVisible is true the form is tall, the label and bar are shown, and Close, Install
        /// and the key box are disabled or hidden. False reverses each setting. A call made off the
        /// UI thread goes through BeginInvoke, which queues the change and returns at once.
        /// </summary>
        private void ControllLoadingItems(bool isVisible)
        {

            if (InvokeRequired)
                BeginInvoke((MethodInvoker)(() =>
                {
                    Height = isVisible ? MaxSize : MinSize;
                }));
            else
                Height = isVisible ? MaxSize : MinSize;

            if (BtnClose.InvokeRequired)
                BtnClose.BeginInvoke((MethodInvoker)(() =>
                {
                    BtnClose.Enabled = !isVisible;
                }));
            else
                BtnClose.Enabled = !isVisible;

            if (BtnInstall.InvokeRequired)
                BtnInstall.BeginInvoke((MethodInvoker)(() =>
                {
                    BtnInstall.Visible = !isVisible;
                }));
            else
                BtnInstall.Visible = !isVisible;

            if (LblSteps.InvokeRequired)
                LblSteps.BeginInvoke((MethodInvoker)(() =>
                {
                    LblSteps.Visible = isVisible;
                }));
            else
                LblSteps.Visible = isVisible;

            if (PbSteps.InvokeRequired)
                PbSteps.BeginInvoke((MethodInvoker)(() =>
                {
                    PbSteps.Visible = isVisible;
                }));
            else
                PbSteps.Visible = isVisible;
            if (TbLicense.InvokeRequired)
                TbLicense.BeginInvoke((MethodInvoker)(() =>
                {
                    TbLicense.Enabled = !isVisible;
                }));
            else
                TbLicense.Enabled = !isVisible;
        }

        /// <summary>
        /// The method creates and returns the first free candidate: the base folder; then
        /// base_Company, if the company name is non-empty and ASCII letters only; then
        /// base_DatabaseName, if non-blank; else base_ plus 8 GUID hex digits. Example: with the
        /// base folder taken and the company formatted to Nord, the result is
        /// C:\cc4000\DALNORENLiides_Nord.
        /// </summary>
        private string GetFolderLocation(DatabaseConnectionInfo dbInfo)
        {
            string shortFolderLocation = @"C:\cc4000\DALNORENLiides";
            if (!Directory.Exists(shortFolderLocation))
            {
                Directory.CreateDirectory(shortFolderLocation);
                return shortFolderLocation;
            }


            string companyPart = FormatCompanyName(dbInfo.CompanyName);
            string longFolderLocation1 = shortFolderLocation + "_" + companyPart;
            if (!Directory.Exists(longFolderLocation1) && !string.IsNullOrWhiteSpace(companyPart) && Regex.IsMatch(companyPart, @"^[a-zA-Z]+$"))
            {
                Directory.CreateDirectory(longFolderLocation1);
                return longFolderLocation1;
            }

            // If it still exists, store by databsae name
            string longFolderLocation2 = shortFolderLocation + "_" + dbInfo.DatabaseName;
            if (!Directory.Exists(longFolderLocation2) && !string.IsNullOrWhiteSpace(dbInfo.DatabaseName))
            {
                Directory.CreateDirectory(longFolderLocation2);
                return longFolderLocation2;
            }

            // if its still not working, just generate random string at the end.
            string longFolderLocation3 = shortFolderLocation + "_" + Guid.NewGuid().ToString().Substring(0, 8);
            Directory.CreateDirectory(longFolderLocation3);
            return longFolderLocation3;
        }

        private string FormatCompanyName(string companyName)
        {
            // Blank input gives an empty string, and GetFolderLocation rejects that for the
            // company-named folder.
            if (string.IsNullOrWhiteSpace(companyName))
                return string.Empty;

            // Split the string by space, remove from every part companyType and space. 
            // Make string to the latin characters. 
           
            companyName = companyName.TrimLeft("OÜ ").TrimRight(" OÜ")
                                     .TrimLeft("SA ").TrimRight(" SA")
                                     .TrimLeft("AS ").TrimRight(" AS")
                                     .TrimLeft("FIE ").TrimRight(" FIE")
                                     .Replace("Ü", "U").Replace("Ö", "O").Replace("Ä", "A").Replace("Õ","O")
                                     .Replace(" ", "");
            // Only the upper-case Ü, Ö, Ä and Õ are replaced. A name that keeps a lower-case õ
            // therefore fails the letters-only test, and the database-name folder is tried
            // instead.
            return companyName;
        }
        /// <summary>
        /// This unpacks into the ZIP's own folder. This overload throws if an entry's target file
        /// already exists, and DoWork then shows the error.
        /// </summary>
        private void ExtractZip(string fullFilePath)
        {
            string folderLocation = Path.GetDirectoryName(fullFilePath);
            ZipFile.ExtractToDirectory(fullFilePath, folderLocation);
        }

        private void BtnClose_Click(object sender, EventArgs e)
        {
            Environment.Exit(0);
        }

        private void TbLicense_TextChanged(object sender, EventArgs e)
        {
            // Install is enabled only while the box holds non-blank text.
            BtnInstall.Enabled = !string.IsNullOrWhiteSpace(TbLicense.Text);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// This returns the build with the highest ProgramVersion that is not above
        /// expectedVersion. With versions 12, 14 and 16 and an expected version of 15, it picks 14.
        /// If no version falls from 1 to expectedVersion, the starting empty Build (BuildId 0) is
        /// returned. A null or empty list throws.
        /// </summary>
        private Build GettingClosestPossibleBuildId(System.Collections.Generic.ICollection<Build> builds, int expectedVersion)
        {
            // search for closest version

            if (builds == null || builds.Count == 0)
                throw new Exception("API Did not return any data");

            Build build = new Build();
            foreach (Build b in builds)
            {
                if (b.ProgramVersion <= expectedVersion && build.ProgramVersion < b.ProgramVersion)
                    build = b;
            }

            return build;
        }

        private void TbLicense_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Enter starts the install the same way the button does.
            if (e.KeyCode == Keys.Enter)
                InstallPress();
        }
        #endregion
    }
}
