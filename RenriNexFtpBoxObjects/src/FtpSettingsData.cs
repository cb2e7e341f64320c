namespace RenriNex.FtpBox.Objects {
    // The connection settings, saved as XML by FtpSettings.
    public class FtpSettingsData {
        // The remote folder, as ftp://host:port/path/
        public string Url { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
