/*
 * StartupStyle values for SignUpPage: what it starts when it appears (1 Google, 2 Facebook,
 * 3 the privacy page, 0 nothing).
 */
namespace bridavel.Login
{
    public static class SignInStyle
    {
        public const int Email = 0;
        public const int Google = 1;
        public const int Facebook = 2;
        public const int SignUpAsAnonymousUser = 3;
    }
}
