/*
 * StartupStyle for a login or sign-up page that opens without starting any sign-in.
 */
namespace bridavel
{
    public static class RecipePageStartupStyle
    {
        public const int NotShowing = 0;
    }
}
