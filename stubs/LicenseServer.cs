// Stand-in for the licence server, which can't be had here: it refuses every key.
namespace Stubs
{
    public static class LicenseServer
    {
        public static bool Validate(string url, string key) => false;
    }
}
