/*
 * Keeps the FTP connection settings as XML in the per-user application data folder. Each
 * SettingsChanged from the FTP object saves the whole settings object and then requests a list
 * refresh. The open-settings command reloads the file into that object. Saving and loading use the
 * same file name and serializer type, so the file that SaveSettings writes is the one LoadSettings
 * reads.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;

using RenriNex.FtpBox.Objects;

namespace RenriNex.FtpBox.Logic
{
    public partial class FtpSettings : Component
    {
        #region Object Model

        FtpBoxApp app = FtpBoxApp.Default;

        #endregion
        #region Constructor / Events

        public FtpSettings()
        {
            InitializeComponent();

            app.Commands.DoOpenSettings += new EventHandler(Commands_DoOpenSettings);
            app.Ftp.SettingsChanged += new EventHandler(Ftp_SettingsChanged);
        }

        void Ftp_SettingsChanged(object sender, EventArgs e)
        {
            SaveSettings();
            app.Commands.RefreshFtpFileList();
        }

        void Commands_DoOpenSettings(object sender, EventArgs e)
        {
            // The handler is detached while loading so that replacing FtpData cannot save the
            // values just read or start a refresh. It is attached again afterwards.
            app.Ftp.SettingsChanged -= new EventHandler(Ftp_SettingsChanged);
            LoadSettings();
            app.Ftp.SettingsChanged += new EventHandler(Ftp_SettingsChanged);
        }

        #endregion
        #region Settings Load/Save

        public void SaveSettings()
        {
            using (TextWriter sw = new StreamWriter(Path.Combine(Application.UserAppDataPath, "FtpBoxSettings.xml")))
            {
                XmlSerializer s = new XmlSerializer(typeof(FtpSettingsData));
                s.Serialize(sw, app.Ftp.FtpData);
            }
        }

        public void LoadSettings()
        {
            FtpSettingsData data;
            string path = Path.Combine(Application.UserAppDataPath, "FtpBoxSettings.xml");

            // When no saved file exists, the current FtpData is kept unchanged.
            if (!File.Exists(path))
                return;

            using (TextReader sr = new StreamReader(path))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // A document with a DTD raises an exception instead of being read, and no external
                // resources are resolved.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;

                using (XmlReader reader = XmlReader.Create(sr, settings))
                {
                    XmlSerializer s = new XmlSerializer(typeof(FtpSettingsData));
                    data = s.Deserialize(reader) as FtpSettingsData;
                }
            }

            app.Ftp.FtpData = data;
        }

        #endregion
    }
}
