/*
 * Exercises private members of MainForm through reflection: the licence box enabling Install, the
 * choice of install folder, unzipping, the connection file and the desktop shortcut. Each test
 * runs with the current directory switched to its own temporary folder, which Dispose restores and
 * deletes. Because the current directory is process-wide, the assembly attribute turns off
 * parallel test runs.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using RalmeTra.Helpers;
using RalmeTra.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalmeTra.Tests
{
    public class MainFormTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "RalmeTra.Tests." + Guid.NewGuid().ToString("N"));
        private readonly string _oldDir = Directory.GetCurrentDirectory();
        private readonly MainForm _form = new MainForm();

        public MainFormTests()
        {
            Directory.CreateDirectory(_dir);
            Directory.SetCurrentDirectory(_dir);
        }

        public void Dispose()
        {
            _form.Dispose();
            Directory.SetCurrentDirectory(_oldDir);
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// GetField gives null for a wrong name, so a misspelt control name fails here with a
        /// NullReferenceException.
        /// </summary>
        private T Control<T>(string name) => (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form);

        /// <summary>
        /// Exceptions from the called method arrive wrapped in TargetInvocationException.
        /// </summary>
        private object Call(string name, params object[] args) =>
            typeof(MainForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_form, args);

        [Fact]
        public void WindowStartsWithInstallDisabledUntilAKeyIsTyped()
        {
            var license = Control<TextBox>("TbLicense");
            var install = Control<Button>("BtnInstall");
            Assert.Equal("License:", Control<Label>("LblLicense").Text);
            Assert.True(Control<Button>("BtnClose").Enabled);
            Assert.False(install.Enabled);

            license.Text = "ABC-123";
            Assert.True(install.Enabled);
            license.Text = "   ";
            Assert.False(install.Enabled);
        }

        [Fact]
        public void InstallFolderIsTakenByCompanyThenDatabaseThenRandomSuffix()
        {
            // Where backslash is not a separator, as under Mono on Unix, this is a relative name,
            // so the folders land in the temporary current directory and go with it.
            const string baseFolder = @"C:\cc4000\DALNORENLiides";
            var info = new DatabaseConnectionInfo { CompanyName = "AS Ülo Puit", DatabaseName = "DB1" };

            // Each returned folder is made on disk, so the next call finds it taken and moves on:
            // the bare name, then "AS Ülo Puit" as UloPuit, then the database name, then eight hex
            // digits.
            Assert.Equal(baseFolder, Call("GetFolderLocation", info));
            Assert.Equal(baseFolder + "_UloPuit", Call("GetFolderLocation", info));
            Assert.Equal(baseFolder + "_DB1", Call("GetFolderLocation", info));
            var random = (string)Call("GetFolderLocation", info);
            Assert.Matches(@"^C:\\cc4000\\DALNORENLiides_[0-9a-f]{8}$", random);
            Assert.True(Directory.Exists(random));

            info.CompanyName = "Firma 2 OÜ";
            Directory.Delete(baseFolder + "_DB1");
            // Deleting _DB1 frees it, and it is picked again.
            Assert.Equal(baseFolder + "_DB1", Call("GetFolderLocation", info));
        }

        [Fact]
        public void ZipIsUnpackedBesideItselfAndDeleted()
        {
            var build = Path.Combine(_dir, "build");
            var folder = Path.Combine(_dir, "install");
            Directory.CreateDirectory(build);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(build, "DALNORENLiides.exe"), "program");
            var zip = Path.Combine(folder, "build.zip");
            ZipFile.CreateFromDirectory(build, zip);

            // The exe must appear next to the zip; the test deletes the zip itself afterwards.
            Call("ExtractZip", zip);
            File.Delete(zip);

            Assert.Equal("program", File.ReadAllText(Path.Combine(folder, "DALNORENLiides.exe")));
            Assert.False(File.Exists(zip));
        }

        [Fact]
        public void ConnectionFileHoldsTheDecryptedPasswordEncryptedAndReadsBack()
        {
            // The private CypherKey encrypts the password the way the stored connection info holds
            // it.
            var key = (byte[])typeof(DatabaseConnectionHelper).GetField("CypherKey", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var info = new DatabaseConnectionInfo
            {
                ServerLocation = @"db.example\SQL",
                DatabaseName = "DB1",
                UserName = "user1",
                DatabasePassword = Cipher.Encrypt("S3cret!", key)
            };

            // The lines DoWork runs for the connection file.
            Directory.CreateDirectory(_dir + Path.DirectorySeparatorChar + "Data");
            var srv = new CentralServer { Name = info.ServerLocation, DatabaseName = info.DatabaseName, LoginName = info.UserName };
            srv.SetloginPWD(DatabaseConnectionHelper.Decrypt(info.DatabasePassword));
            srv.Filename = _dir + Path.DirectorySeparatorChar + @"Data\compucash.con";
            srv.WriteConfig();

            var text = File.ReadAllText(srv.Filename);
            Assert.DoesNotContain("S3cret!", text);
            // WriteConfig stores the password encrypted with PWDSecurity, never in plain text.
            Assert.Contains(new PWDSecurity().Encrypt("S3cret!", false), text);
            CentralServer back;
            using (var reader = new StreamReader(srv.Filename))
                back = (CentralServer)new XmlSerializer(typeof(CentralServer)).Deserialize(reader);
            Assert.Equal(new[] { @"db.example\SQL", "DB1", "user1", "S3cret!" },
                new[] { back.Name, back.DatabaseName, back.LoginName, back.GetloginPWD() });
        }

        [Fact]
        public void ShortcutOnTheDesktopPointsAtTheInstalledExe()
        {
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // The WshShell stub writes the shortcut as a plain file, so the desktop must be a
            // throwaway folder.
            Assert.StartsWith(Path.GetTempPath(), desktop); // HOME must be a temporary folder, see README
            Directory.CreateDirectory(desktop);
            var folder = Path.Combine(_dir, "DALNORENLiides_Firma");
            var exe = Path.Combine(folder, "DALNORENLiides.exe");
            Directory.CreateDirectory(folder);
            File.WriteAllText(exe, "program");

            Call("MakeShortcutsToDesktop", exe);

            // The link is named after the install folder and holds the exe and its folder, one a
            // line.
            Assert.Equal(new[] { exe, folder }, File.ReadAllLines(Path.Combine(desktop, "DALNORENLiides_Firma.lnk")));
        }
    }
}
