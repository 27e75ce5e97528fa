/*
 * The account details the login and sign-up pages hand to IParseMethods.
 */
namespace bridavel
{
    public class User
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public bool emailSubscribed { get; set; }
        public bool purchasedBurbleProduct { get; set; }
        public bool purchasedLeanProduct { get; set; }
        public string subscriptionDate { get; set; }
    }
}
