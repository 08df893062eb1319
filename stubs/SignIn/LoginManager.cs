// Stand-in for the sign-in service that the editor code asks before it lets a user add the rotate
// animation component. It always answers "not signed in"; nothing here can sign a user in.
namespace ALVERIX.VketCloudSDK.Core
{
    public static class LoginManager
    {
        public static bool getLogin() => false;
    }
}
