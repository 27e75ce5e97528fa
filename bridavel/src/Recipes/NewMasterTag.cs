namespace bridavel.Recipes
{
    //Main Tag master file, this is used populate the categoryList on the Category page which in turn opens up pages as required

    public class NewMasterTag
    {
        public string DisplayName { get; set; } // display name from tag_display
        public string numRecipes { get; set; } // value displayed next to display name, the count of number of recipes with this TAG
        public string Tags { get; set; } // the actual tag name used in the SQL lookup of the recipe
        public int id { get; set; } // the page the items upon selection will open
        public bool tagEnabled { get; set; } // if the tag is enabled
        public string icon1 { get; set; } // on 
        public string icon2 { get; set; } // off
        public Xamarin.Forms.Color bgColor { get; set; } // the tile's colour
        public bool ShowIcon { get; set; } = true; // if the tile shows its icons
    }
}
