using Stubs;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// The extension's licence: granted only when the licence server at the url accepts the key.
    /// </summary>
    public class SOLNOTECLicense
    {
        private readonly string _url;

        public SOLNOTECLicense(string url)
        {
            _url = url;
        }

        public bool isLicensed { get; private set; }

        public void Link(string key)
        {
            isLicensed = LicenseServer.Validate(_url, key);
        }
    }
}
