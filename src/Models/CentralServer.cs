/*
 * Holds a central database server's connection settings and saves them to file. The password is
 * plain in memory but encrypted through PWDSecurity whenever it leaves the object. XmlSerializer
 * writes the current format from the public name, login, database and the encrypting LoginPWD
 * property. A legacy binary file, read with BinaryFormatter through the ISerializable members, is
 * converted to XML on first read. The file-name constructor loads the settings and may replace the
 * password with one from a registry database. Reads look in the application folder, and writes go
 * to Filename.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using RalmeTra.Helpers;
using System.Xml.Serialization;

namespace RalmeTra.Models
{
    /// <summary>
    /// Central server info
    /// </summary>
    [Serializable()]
    public sealed class CentralServer : System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// This field holds the password in plain text, and GetloginPWD, ToString and the
        /// ISerializable members use it directly.
        /// </summary>
        [NonSerialized()] private string loginPWD;
        /// <summary>
        /// This is the target of WriteConfig, and the XmlIgnore on Filename keeps it out of the
        /// XML.
        /// </summary>
        [NonSerialized()] private string filename;
        [NonSerialized()] private const string pwdpre = "<PASSWORD_PREFIX>";

        public string Name { get; set; }
        public string LoginName { get; set; }
        public string DatabaseName { get; set; }
        [XmlIgnore]
        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }
        /// <summary>
        /// XmlSerializer calls this getter when writing, so the file receives the encrypted form.
        /// It calls the setter when reading, which decrypts the value back into loginPWD. Callers
        /// that need the plain value use GetloginPWD.
        /// </summary>
        public string LoginPWD
        {
            get
            {
                PWDSecurity pwdSec = new PWDSecurity();
                return pwdSec.Encrypt(loginPWD, false);
            }
            set
            {
                PWDSecurity pwdSec = new PWDSecurity();
                loginPWD = pwdSec.Decrypt(value, false);
            }
        }
        public string GetloginPWD()
        {
            return loginPWD;
        }
        public void SetloginPWD(string pwd)
        {
            loginPWD = pwd;
        }

        /// <summary>
        /// This is a per-instance cache of the application folder, filled on the first call to
        /// AppPath.
        /// </summary>
        private bool pathreaded;
        private string pathStore;

        [XmlIgnore]
        public bool ServerOK { get; set; } = false;

        // Konstruktor
        public CentralServer(string fileName)
        {
            // Salvestame konstruktori poolt antud filenime muutujasse
            filename = fileName;

            // A false result, meaning no file was found, leaves the fields null. A file that fails
            // to deserialize throws out of this constructor.
            ReadConfig(fileName);

            // A database with this fixed name skips the registry lookup.
            if (string.Equals(DatabaseName, "Compucash", StringComparison.CurrentCultureIgnoreCase))
                return;

            int spre = 16729;
            int ipwd = 16729438;

            // PWD salvestatakse failis võtme abil Compucashi Officest.
            // Kuid selle võtme vaataakse läbi, kui sisestada Osale uus PWD-le.
            // Et siis saaks kontrollida, kas PWD on õige, pärime selle Centralist.

            string pwdpre = CentralServer.pwdpre + spre.ToString();

            // This connects with a built-in login to a fixed registry database, to find the stored
            // password for this login and database.
            string ConString = "Password=438" + pwdpre + "; Persist Security Info=True; " +
                               "User ID=Compucash;Initial Catalog=CC_central; Data Source=ccregistry.example,65432";

            using (SqlConnection cn = new SqlConnection(ConString))
            {
                // The login and database are bound as parameters. The fourth column is the
                // password, decrypted by SQL Server's DecryptByPassPhrase and converted to
                // varchar(50).
                string sSQL = "SELECT PrimaryBaseAddress, PrimaryBaseUser, PrimaryBaseName, CONVERT(varchar(50), " +
                              "DecryptByPassPhrase('" + ipwd.ToString() + pwdpre + "', PrimaryBasePSW)) " +
                              "FROM ClientDbRegistry " +
                              "WHERE baseuser = @baseUser " +
                              "AND baseName = @baseName";

                SqlCommand objCmd = new SqlCommand(sSQL, cn);
                objCmd.Parameters.AddWithValue("@baseUser", LoginName ?? string.Empty);
                objCmd.Parameters.AddWithValue("@baseName", DatabaseName ?? string.Empty);
                objCmd.Connection.Open();
                using (SqlDataReader reader = objCmd.ExecuteReader())
                {
                    // Only the first matching row is used.
                    if (reader.Read())
                    {
                        // This acts only when the registry holds a non-empty password that differs
                        // from the one loaded from file.
                        if (reader[3].ToString() != "" && reader[3].ToString() != loginPWD)
                        {
                            string ConString1 = "Data Source=" + Name + ";Initial Catalog=" + DatabaseName + ";" +
                                                "Persist Security Info=True;User ID=" + LoginName + ";Password=" + reader[3].ToString() +
                                                ";Pooling =false;Connection Timeout=320";
                            using (SqlConnection cn1 = new SqlConnection(ConString1))
                            {
                                try
                                {
                                    // The candidate password is adopted and saved only if a
                                    // connection opens with it. Any failure is swallowed, and the
                                    // password from the file stays.
                                    cn1.Open();
                                    loginPWD = reader[3].ToString();
                                    // This writes to the fileName given to this constructor.
                                    WriteConfig();
                                }
                                catch (Exception e)
                                {
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The binary deserialization entry point reads the four keys that GetObjectData writes and
        /// decrypts PWD into loginPWD.
        /// </summary>
        public CentralServer(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
        {
            Name = info.GetString("ServerName");
            DatabaseName = info.GetString("Database");
            LoginName = info.GetString("Login");
            PWDSecurity pwd = new PWDSecurity();
            loginPWD = pwd.Decrypt(info.GetString("PWD"), false);
        }
        /// <summary>
        /// XmlSerializer requires this constructor, and ReadConfig uses it as a fallback. It reads
        /// no file and runs no query.
        /// </summary>
        public CentralServer()
        {
        }
        //Serialization function.
        [System.Security.Permissions.SecurityPermissionAttribute(
            System.Security.Permissions.SecurityAction.Demand,
            SerializationFormatter = true)]
        public void GetObjectData(
                                  System.Runtime.Serialization.SerializationInfo info,
                                  System.Runtime.Serialization.StreamingContext context)
        {

            // These key names must match the ones the serialization constructor reads, and the
            // password is stored encrypted.
            info.AddValue("ServerName", Name);
            info.AddValue("Database", DatabaseName);
            info.AddValue("Login", LoginName);
            PWDSecurity pwd = new PWDSecurity();
            info.AddValue("PWD", pwd.Encrypt(loginPWD, false));
        }

        // Funktsioon konfigu faili kirjutamiseks
        public bool WriteConfig(string Filename)
        {
            // This serializes the object to the path in the Filename property, replacing any
            // existing file. Any exception, such as a missing folder, comes back as false rather
            // than being thrown.
            bool res = false;

            try
            {
                // Definime uue serializeri, mis oskab serializeerida CentralServer objekti
                XmlSerializer xs = new XmlSerializer(typeof(CentralServer));

                // vaatame, et kui faili pole, siis teeme selle olemasolevast andmetest
                using (TextWriter w = new StreamWriter(this.Filename))
                {
                    // Serualizeerime
                    xs.Serialize(w, this);
                }
                res = true;
            }
            catch
            {
                res = false;
            }
            finally
            {
            }
            return res;
        }
        /// <summary>
        /// Reads config in serialized format from the file.
        /// </summary>
        /// <param name="FileName">File name with full path</param>
        /// <returns>True if file was read, false otherwise</returns>
        public bool ReadConfig(string FileName)
        {
            // The XML file Data\compucash.con in the application folder is tried first, then the
            // binary file data\<FileName>. If neither exists, the method returns false and the
            // instance is unchanged. A deserialization error is rethrown after the stream is
            // closed.
            bool res = false;
            CentralServer config;

            // Loome filestreami millest lugeda
            if (File.Exists(AppPath() + @"Data\compucash.con"))
            {//if online version exists
                XmlSerializer xs = new XmlSerializer(typeof(CentralServer));

                // Loome filestreami millest lugeda
                FileStream fs = new FileStream(AppPath() + @"Data\compucash.con", FileMode.Open);
                try
                {
                    // Deserializeerime *.xml faili sisu objekti
                    config = (CentralServer)xs.Deserialize(fs);
                    res = true;
                }
                catch
                {

                    config = new CentralServer();
                    res = false;
                    throw;
                }
                finally
                {

                    fs.Close(); // Sulgeme lugemise stream-i
                }
            }
            else if (File.Exists(AppPath() + @"data\" + FileName))
            {//if binary version exist we convert it to a new xml format
                // Loome serializeri
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter;
                // The binder limits the binary payload to the CentralServer type.
                formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Binder = new CentralServerBinder();

                // Loome filestreami millest lugeda
                System.IO.FileStream fs = new FileStream(AppPath() + @"data\" + FileName, FileMode.Open);

                try
                {
                    // Deserializeerime *.cc faili sisu objekti
                    config = (CentralServer)formatter.Deserialize(fs);
                    res = true;
                    fs.Close(); // Sulgeme lugemise stream-i
                }
                catch
                {

                    config = new CentralServer();
                    res = false;
                    throw;
                }
                finally
                {

                    fs.Close(); // Sulgeme lugemise stream-i
                }

                // This converts the legacy file by writing an XML copy, and deletes the binary
                // file only once the XML file exists.
                config.Filename = AppPath() + @"Data\compucash.con";
                config.WriteConfig();

                if (File.Exists(AppPath() + @"Data\compucash.con"))
                    File.Delete(AppPath() + @"data\" + FileName);

            }
            else
                return false; // No files found

            // Omistame faili väärtused
            LoginName = config.LoginName;
            // config is a separate object, so its values are copied onto this instance, including
            // the plain password.
            Name = config.Name;
            loginPWD = config.loginPWD;
            DatabaseName = config.DatabaseName;

            return res;
        }

        //reads and stores application path information
        private void readAppPath()
        {
            // This takes the folder of the executing assembly's first module and adds a trailing
            // backslash, so AppPath() + "Data\..." forms a valid path. For example,
            // C:\app\setup.exe gives C:\app\.
            Module[] m = Assembly.GetExecutingAssembly().GetModules();
            string path = Path.GetDirectoryName(m[0].FullyQualifiedName);
            if (path.Length > 0 && path[path.Length - 1] != '\\')
                path += "\\";
            pathreaded = true;
            pathStore = path;
        }

        private string AppPath()
        {
            if (pathreaded == false)
            {
                readAppPath();
                return pathStore;
            }
            else
            {
                return pathStore;
            }
        }
		public override string ToString()
		{
			// This builds a SqlClient connection string with the plain password, such as Data
			// Source=srv;Initial Catalog=db;Persist Security Info=True;User
			// ID=usr;Password=...;Pooling =false;Connection Timeout=320;
			return string.Join("", "Data Source=", Name, ";" +
					   "Initial Catalog=", DatabaseName, ";" +
					   "Persist Security Info=True;" +
					   "User ID=", LoginName, ";" +
					   "Password=", loginPWD, ";" +
					   "Pooling =false;" +
					   "Connection Timeout=320;");
		}
        // Funktsioon konfi info kirjutamiseks faili nr 1
        public bool WriteConfig()
        {
            // This writes to the path given at construction or set through Filename.
            return WriteConfig(filename);
        }

        // Lubab binaarfailist lugeda ainult CentralServer objekti
        private sealed class CentralServerBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// Only the exact full name of CentralServer is accepted. Any other type throws
            /// SerializationException, which makes ReadConfig's binary read fail.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(CentralServer).FullName)
                    return typeof(CentralServer);
                throw new System.Runtime.Serialization.SerializationException("Unexpected type: " + typeName);
            }
        }
    }
}
