/*
 * Models one row of the extras menu: its display text, an icon key with its font, a numeric id, an
 * optional link, and flags that choose between an icon and an image. The constructors fill in
 * different subsets of these fields: an icon row without a link, an icon row with a link, and an
 * image row that has no icon key or font. GetList builds the whole menu in display order and reads
 * the login state from App.ParseMethods to decide which account rows appear. Login and Logout both
 * carry id 11, so the id alone cannot tell those two rows apart.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace bridavel.Extras
{
    public class ExtrasDataSource
    {
        /// <summary>
        /// Builds an icon row with no link: Url is null, ShowIcon is true and both image flags are
        /// false.
        /// </summary>
        public ExtrasDataSource(string name, string keyName, string font, int id)
        {
            this.Name = name;
            this.Key = keyName;
            this.Id = id;
            this.Font = font;
            Url = null;
            ShowIcon = true;
            ShowBurbleImage = false;
            ShowZendeBexImage = false;

        }

        /// <summary>
        /// Same as the first constructor, but also stores a link in Url.
        /// </summary>
        public ExtrasDataSource(string name, string keyName, string font, int id, string url)
        {
            this.Name = name;
            this.Key = keyName;
            this.Font = font;
            this.Id = id;
            Url = url;
            ShowIcon = true;
            ShowBurbleImage = false;
            ShowZendeBexImage = false;
            
        }

        /// <summary>
        /// Builds an image row: Key and Font become empty strings rather than null, and ShowIcon is
        /// false, so only the two flags decide which image shows. Both flags can be true at once.
        /// </summary>
        public ExtrasDataSource(string name, int id, string url, bool burbleimage, bool leanimage)
        {
            this.Name = name;
            Key = string.Empty;
            Font = string.Empty;
            this.Id = id;
            Url = url;
            ShowIcon = false;
            ShowBurbleImage = burbleimage;
            ShowZendeBexImage = leanimage;
        }

        public string Name { get; set; }
        /// <summary>
        /// These backing fields only pass values through, so the properties behave like
        /// auto-properties.
        /// </summary>
        string key;
        public string Key
        {
            get => key;
            set => key = value;
        }
        public string Font { get; set; }
        int id;
        public int Id
        {
            get => id;
            set => this.id = value;
        }
        string url;
        public string Url
        {
            get => url;
            set => this.url = value;
        }

        public bool ShowIcon { get; set; }
        public bool ShowBurbleImage { get; set; }
        public bool ShowZendeBexImage { get; set; }

        /// <summary>
        /// Builds a new list on each call, and the order of the Add calls is the order of the rows
        /// on screen.
        /// </summary>
        public static List<ExtrasDataSource> GetList()
        {
            List<ExtrasDataSource> items = new List<ExtrasDataSource>();

            // The logged-in check near the end is the exact negation of this condition. An
            // anonymous or logged-out user therefore gets only Login, while any other user gets
            // only User Management and Logout.
            if (App.ParseMethods.IsUserAnon() || !App.ParseMethods.IsUserLoggedIn())
            {
                items.Add(new ExtrasDataSource(AppResources.Login, "fas-sign-in-alt", App.fontawesomeSolid, 11));
            }

            items.Add(new ExtrasDataSource(AppResources.Purchase_Upgrade, "fas-unlock", App.fontawesomeSolid, 1));
            // Uses the image constructor with leanimage set to true, so this row shows the
            // ZendeBex image and no icon.
            items.Add(new ExtrasDataSource(AppResources.About_ZendeBex, 2, "https://www.recipesite.example/about/", false, true));
            items.Add(new ExtrasDataSource(AppResources.Redisplay_Help, "fab-first-order", App.fontawesomeBrands, 29));
            items.Add(new ExtrasDataSource(AppResources.Help_Contact, "fas-unlock-alt", App.fontawesomeSolid, 4, "https://www.recipesite.example/help-contact-us/"));
            items.Add(new ExtrasDataSource(AppResources.Follow_Instagram, "fab-instagram", App.fontawesomeBrands, 5));
            items.Add(new ExtrasDataSource(AppResources.Follow_Facebook, "fab-facebook", App.fontawesomeBrands, 44));
            items.Add(new ExtrasDataSource(AppResources.Leave_Review, "far-thumbs-up", App.fontawesomeRegular, 6));
            items.Add(new ExtrasDataSource(AppResources.Credits, "fas-fire", App.fontawesomeSolid, 7, "https://www.recipesite.example/credits/"));
            items.Add(new ExtrasDataSource(AppResources.Privacy, "fas-user-secret", App.fontawesomeSolid, 8, "https://www.recipesite.example/privacy/"));
            items.Add(new ExtrasDataSource(AppResources.Disclaimer, "fas-info-circle", App.fontawesomeSolid, 9, "https://www.recipesite.example/disclaimer/"));
            items.Add(new ExtrasDataSource(AppResources.Whats_New, "fas-newspaper", App.fontawesomeSolid, 45));
            items.Add(new ExtrasDataSource(AppResources.App_Info, "fas-question-circle", App.fontawesomeSolid, 10));

            if (App.ParseMethods.IsUserLoggedIn() && !App.ParseMethods.IsUserAnon())
            {
                items.Add(new ExtrasDataSource(AppResources.User_Management, "fas-user", App.fontawesomeSolid, 34));
                // Uses id 11, the same id as Login.
                items.Add(new ExtrasDataSource(AppResources.Logout, "fas-sign-out-alt", App.fontawesomeSolid, 11));
            }

            return items;
        }

    
    }
}
