/*
 * Declares GetLocalVersion, which returns a local version as a string.
 */
namespace AppMobile
{
    public interface ILocalVersion
    {
        string GetLocalVersion();
    }
}
