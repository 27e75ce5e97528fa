/*
 * Builds the fixed set of recipe filter tags for the front page, each with a label, a search term
 * string, a numeric id, icon names and a background colour. GetTagList only assembles the list;
 * two flags decide whether the "All Recipes" and "Free" entries lead it. GetList first asks the
 * App purchase checks through AddFree whether to include "Free", always includes "All Recipes",
 * and then fills each tag's recipe count by passing its Tags string to App.numRecipesWithTags. The
 * class holds no state, so every call builds fresh tag objects.
 */
using System.Collections.Generic;

namespace bridavel.Recipes
{
    /// <summary>
    /// Static helper class; nothing is cached between calls.
    /// </summary>
    public class FrontPageDataSource
    {
        /// <summary>
        /// Returns the tags in display order: optional "All Recipes" first, optional "Free" second,
        /// then 23 fixed entries. With both flags false the list has 23 items; with both true it
        /// has 25. numRecipes is never set here, so callers that need counts must fill them, as
        /// GetList does.
        /// </summary>
        public static List<Recipes.NewMasterTag> GetTagList(bool bAddFree, bool bAllRecipes)
        {
            // A new list and new tag objects are built on every call, so a caller can change items
            // without affecting later calls.
            var listTag = new List<NewMasterTag>();

            ///create the default All recipe tag.
            if (bAllRecipes)
                listTag.Add(new NewMasterTag()
                {
                    DisplayName = "All Recipes",
                    Tags = string.Empty,
                    id = 1,
                    tagEnabled = false,
                    icon1 = "fas-utensils-alt",
                    icon2 = string.Empty,
                    bgColor = Xamarin.Forms.Color.FromHex("757575")
                });

            // The "Free" entry is conditional, unlike the rest, so its id 10 can be missing from
            // the list. Callers should not rely on a fixed index for any tag after it.
            if (bAddFree)
                listTag.Add(new Recipes.NewMasterTag()
                {
                    DisplayName = "Free",
                    Tags = "Free",
                    id = 10,
                    tagEnabled = false,
                    icon1 = "far-usd-circle",
                    icon2 = "fas-slash",
                    bgColor = Xamarin.Forms.Color.FromHex("DD2C00")
                });

            // Every fixed entry starts with tagEnabled false. icon2 is empty except on "Free",
            // "Low carbs", "Dairy Free" and "Gluten Free", which all use "fas-slash".
            listTag.Add(new Recipes.NewMasterTag()
            {
                DisplayName = "New",
                Tags = "New",
                id = 20,
                tagEnabled = false,
                icon1 = "fas-star-exclamation",
                icon2 = string.Empty,
                bgColor = Xamarin.Forms.Color.FromHex("009688")
            });
            listTag.Add(new Recipes.NewMasterTag()
            {
                DisplayName = "90 Day CYO",
                Tags = "mydietburble",
                id = 30,
                tagEnabled = false,
                icon1 = "far-chart-pie",
                icon2 = string.Empty,
                bgColor = Xamarin.Forms.Color.FromHex("303F9F")
            });
            listTag.Add(new Recipes.NewMasterTag()
            {
                DisplayName = "Low carbs",
                Tags = "lowcarb",
                id = 40,
                tagEnabled = false,
                icon1 = "fal-bread-slice",
                icon2 = "fas-slash",
                bgColor = Xamarin.Forms.Color.FromHex("AA00FF")
            });
            // List order is not id order: "Carb refuel" has id 130 but sits between ids 40 and 50.
            // Any code that sorts by id would move it. All ids in this method are distinct.
            listTag.Add(new Recipes.NewMasterTag()
            {
                DisplayName = "Carb refuel",
                Tags = "carbrefuel",
                id = 130,
                tagEnabled = false,
                icon1 = "fal-bread-loaf",
                icon2 = string.Empty,
                bgColor = Xamarin.Forms.Color.FromHex("1E88E5")
            });
            listTag.Add(new Recipes.NewMasterTag()
            {
                DisplayName = "Vegetarian",
                Tags = "vegetarian",
                id = 50,
                tagEnabled = false,
                icon1 = "fas-seedling",
                icon2 = string.Empty,
                bgColor = Xamarin.Forms.Color.FromHex("1B5E20")
            });
            // Tags can hold several terms joined by '|', here "vegan" and "plant based". The whole
            // string, not each term, is what GetList passes to numRecipesWithTags.
            listTag.Add(new Recipes.NewMasterTag()
            {
                DisplayName = "Vegan",
                Tags = "vegan|plant based",
                id = 60,
                tagEnabled = false,
                icon1 = "fas-leaf",
                icon2 = string.Empty,
                bgColor = Xamarin.Forms.Color.FromHex("558B2F")
            });
            listTag.Add(new Recipes.NewMasterTag()
            {
                DisplayName = "Dairy Free",
                Tags = "Dairy free",
                id = 70,
                tagEnabled = false,
                icon1 = "fal-cow",
                icon2 = "fas-slash",
                bgColor = Xamarin.Forms.Color.FromHex("212121")
            });
            listTag.Add(new Recipes.NewMasterTag()
            {
                DisplayName = "Gluten Free",
                Tags = "Gluten Free",
                id = 80,
                tagEnabled = false,
                icon1 = "fal-wheat",
                icon2 = "fas-slash",
                bgColor = Xamarin.Forms.Color.FromHex("F9A825")
            });
            listTag.Add(new Recipes.NewMasterTag()
            {
                DisplayName = "Snacks",
                Tags = "Snacks",
                id = 90,
                tagEnabled = false,
                icon1 = "far-popcorn",
                icon2 = string.Empty,
                bgColor = Xamarin.Forms.Color.FromHex("2962FF")
            });
            listTag.Add(new Recipes.NewMasterTag()
            {
                DisplayName = "Breakfast",
                Tags = "Breakfast",
                id = 100,
                tagEnabled = false,
                icon1 = "far-egg-fried",
                icon2 = string.Empty,
                bgColor = Xamarin.Forms.Color.FromHex("E65100")
            });
            listTag.Add(new Recipes.NewMasterTag()
            {
                DisplayName = "Seafood",
                Tags = "fish|prawns|cod|haddock",
                id = 110,
                tagEnabled = false,
                icon1 = "far-fish",
                icon2 = string.Empty,
                bgColor = Xamarin.Forms.Color.FromHex("01579B")
            });
            // "Italian" appears in this term string and is also the Tags value of the separate
            // "Italian" entry (id 170), so the two tags share a term.
            listTag.Add(new Recipes.NewMasterTag()
            {
                DisplayName = "Mediterranean",
                Tags = "Mediterranean|spanish|Italian|greek",
                id = 120,
                tagEnabled = false,
                icon1 = "far-pizza-slice",
                icon2 = string.Empty,
                bgColor = Xamarin.Forms.Color.FromHex("558B2F")
            });
            listTag.Add(new Recipes.NewMasterTag()
            {
                DisplayName = "Lunch",
                Tags = "Lunch",
                id = 140,
                tagEnabled = false,
                icon1 = "far-salad",
                icon2 = string.Empty,
                bgColor = Xamarin.Forms.Color.FromHex("78909C")
            });
            listTag.Add(new Recipes.NewMasterTag()
            {
                DisplayName = "Dinner",
                Tags = "Dinner",
                id = 150,
                tagEnabled = false,
                icon1 = "far-pie",
                icon2 = string.Empty,
                bgColor = Xamarin.Forms.Color.FromHex("BA68C8")
            });
            listTag.Add(new Recipes.NewMasterTag()
            {
                DisplayName = "Fakeaway",
                Tags = "Fakeaway",
                id = 160,
                tagEnabled = false,
                icon1 = "far-french-fries",
                icon2 = string.Empty,
                bgColor = Xamarin.Forms.Color.FromHex("EC407A")
            });
            listTag.Add(new Recipes.NewMasterTag()
            {
                DisplayName = "Italian",
                Tags = "Italian",
                id = 170,
                tagEnabled = false,
                icon1 = "far-pizza",
                icon2 = string.Empty,
                bgColor = Xamarin.Forms.Color.FromHex("EF5350")
            });
            listTag.Add(new Recipes.NewMasterTag()
            {
                DisplayName = "Soups",
                Tags = "soup",
                id = 180,
                tagEnabled = false,
                icon1 = "far-soup",
                icon2 = string.Empty,
                bgColor = Xamarin.Forms.Color.FromHex("7986CB")
            });
            listTag.Add(new Recipes.NewMasterTag()
            {
                DisplayName = "Asian",
                Tags = "asian|chinese|thai",
                id = 190,
                tagEnabled = false,
                icon1 = "far-dragon",
                icon2 = string.Empty,
                bgColor = Xamarin.Forms.Color.FromHex("26A69A")
            });
            listTag.Add(new Recipes.NewMasterTag()
            {
                DisplayName = "Indian",
                Tags = "indian",
                id = 200,
                tagEnabled = false,
                icon1 = "far-pepper-hot",
                icon2 = string.Empty,
                bgColor = Xamarin.Forms.Color.FromHex("43A047")
            });
            listTag.Add(new Recipes.NewMasterTag()
            {
                DisplayName = "Mexican",
                Tags = "mexican",
                id = 210,
                tagEnabled = false,
                icon1 = "far-burrito",
                icon2 = string.Empty,
                bgColor = Xamarin.Forms.Color.FromHex("FFCA28")
            });
            listTag.Add(new Recipes.NewMasterTag()
            {
                DisplayName = "Burgers",
                Tags = "burger",
                id = 220,
                tagEnabled = false,
                icon1 = "far-cheeseburger",
                icon2 = string.Empty,
                bgColor = Xamarin.Forms.Color.FromHex("B71C1C")
            });
            listTag.Add(new Recipes.NewMasterTag()
            {
                DisplayName = "Sandwiches",
                Tags = "sandwich",
                id = 230,
                tagEnabled = false,
                icon1 = "far-sandwich",
                icon2 = string.Empty,
                bgColor = Xamarin.Forms.Color.FromHex("FF5722")
            });
            listTag.Add(new Recipes.NewMasterTag()
            {
                DisplayName = "Sides",
                Tags = "Sides",
                id = 240,
                tagEnabled = false,
                icon1 = "far-carrot",
                icon2 = string.Empty,
                bgColor = Xamarin.Forms.Color.FromHex("3F51B5")
            });

            // The list is returned in insertion order with no sorting or de-duplication.
            return listTag;
        }

        /// <summary>
        /// Decides whether to show the "Free" tag. It returns true only when all three checks are
        /// false. For example, a user with a subscription but no purchases gives bSub true, so the
        /// method returns false and "Free" is left out.
        /// </summary>
        static bool AddFree()
        {
            // All three checks always run, because each is stored before the combined test.
            var bPurch = App.ParseMethods.HasUserPurchasedBurble();
            var lPurch = App.ParseMethods.HasUserPurchasedLean();
            var bSub = App.ParseMethods.doesUserHaveSubscription();
            return !(bPurch || lPurch || bSub);
        }

        /// <summary>
        /// Builds the front-page tag list with counts. "All Recipes" is always included because
        /// bAllRecipes is passed as true, and "Free" depends on the user's purchase state at the
        /// moment of the call.
        /// </summary>
        public static List<Recipes.NewMasterTag> GetList()
        {
            // AddFree() runs before the list is built, so the purchase checks are made once per
            // GetList call.
            var listTag = GetTagList(AddFree(), true);
            foreach (var item in listTag)
            {
                // Each tag's Tags string is passed unchanged, including the empty string of "All
                // Recipes" and pipe-joined strings such as "fish|prawns|cod|haddock". The "F0"
                // format prints the count with no decimal places, so a count of 12 becomes "12".
                // This makes one numRecipesWithTags call per tag, 24 or 25 calls per GetList.
                item.numRecipes = App.numRecipesWithTags(item.Tags).ToString("F0");
            }
            return listTag;
        }
    }
}
