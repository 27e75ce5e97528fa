/*
 * Fills one shared observable list of recipe rows from App.mainRecipes in three ways: stored
 * favourites only, a tag filter, or a free-text search. Every fill clears the list in place, reads
 * each recipe's favourite state through App.ParseMethods, writes it back onto the recipe, and
 * clears the row's lock when App.recipeLocked says the recipe is not locked. When nothing matches
 * and addBlank is true, a single placeholder row with recipeId -1 is added. The toggle and refresh
 * methods change favourite state on existing rows through the two visibility flags, which raise
 * change notifications. Row commands send MessagingCenter messages that carry their parameter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using bridavel.Recipes;
using Newtonsoft.Json;
using Plugin.Messaging;
using Plugin.Settings;

namespace bridavel.Recipes
{
    public class RecipeGridViewModel
    {
        /// <summary>
        /// Every get method clears and refills this same collection unless it is null, so a view
        /// bound to it sees the new rows without rebinding.
        /// </summary>
        public ObservableCollection<ItemModel> list;
        /// <summary>
        /// Keys are lower-case search terms. When a term is not found, each listed word is tried in
        /// its place, so searching "fish" matches a recipe titled "Salmon Bake".
        /// </summary>
        private Dictionary<string, string[]> AlternativeWords;

        public RecipeGridViewModel()
        {
            AlternativeWords = new Dictionary<string, string[]>
            {
                {"fish", new string[] {"prawn","cod","tuna","haddock", "pollock", "salmon", "mackerel", "mussel", "mussels" } },
                {"cheese", new string[] {"mozzarella","cheddar","feta" } },
                {"beef", new string[] {"steak","pastrami" } }
            };

            list = new ObservableCollection<ItemModel>();
        }

        public void toggleFavourite(ItemModel item)
        {
            toggleFavouriteId(item.recipeId);
        }

        /// <summary>
        /// Reads the stored state, inverts it, updates the first row with this id, then saves the
        /// inverted value. If no row has the id, the stored value is still flipped.
        /// </summary>
        public void toggleFavouriteId(int recipeToToggle)
        {
            //is recipe favourite now
            bool bIsFavNow = App.ParseMethods.IsRecipeFavourite(recipeToToggle);

            //will recipe be favourite after this function
            if (!bIsFavNow)
            {
                bIsFavNow = true;
            }
            else
            {
                bIsFavNow = false;
            }
            
            //change
            foreach (var item in list)
            {
                if (item.recipeId == recipeToToggle)
                {
                    // The break in both branches stops after the first row with this id, so a
                    // duplicate row keeps its old flags.
                    item.bIsFav = bIsFavNow;
                    
                    if (bIsFavNow == true)
                    {
                        item.IsFavVisible = true;
                        item.IsFavNotVisible = false;
                        break;
                    }
                    else
                    {
                        item.IsFavVisible = false;
                        item.IsFavNotVisible = true;
                        break;
                    }
                }
            }
            //save preference
            App.ParseMethods.setRecipeFavourite(recipeToToggle, bIsFavNow);
        }

        /// <summary>
        /// Re-reads the stored state for every row already in the list without rebuilding it. A
        /// placeholder row with id -1 is queried too.
        /// </summary>
        public void refreshFavourites()
        {
            foreach (var item in list)
            {
                item.bIsFav = App.ParseMethods.IsRecipeFavourite(item.recipeId);
                if (item.bIsFav)
                {
                    item.IsFavVisible = true;
                    item.IsFavNotVisible = false;
                }
                else
                {
                    item.IsFavVisible = false;
                    item.IsFavNotVisible = true;
                }
            }
        }

        /// <summary>
        /// The match is exact and case-sensitive against whole tag elements, and tags must not be
        /// null.
        /// </summary>
        private bool IsRecipeVeg(string[] tags)
        {
            if (tags.Contains("vegetarian") || tags.Contains("vegan"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps only recipes whose stored state is favourite, in the dictionary's enumeration
        /// order.
        /// </summary>
        public void getFavouriteList(bool addBlank)
        {
            if (list == null)
            {
                list = new ObservableCollection<ItemModel>();
            }
            else
            {
                list.Clear();
            }

            foreach (KeyValuePair<int, recipeItem> pair in App.mainRecipes)
            {
                recipeItem individualRecipe = pair.Value;

                // This writes onto the shared recipe object in App.mainRecipes, not onto a copy
                // made here.
                individualRecipe.bIsFav = App.ParseMethods.IsRecipeFavourite(individualRecipe.id);

                if (individualRecipe.bIsFav)
                {
                    ItemModel newItem = new ItemModel
                    {
                        ImageUrl = FileImageSource.FromFile(individualRecipe.fullImage),
                        bIsFav = individualRecipe.bIsFav,
                        recipeId = individualRecipe.id,
                        FileName = individualRecipe.title,
                        bLocked = individualRecipe.bLocked,
                        bNew = individualRecipe.bNew,
                        bVeg = IsRecipeVeg(individualRecipe.tags),
                        tags = individualRecipe.tags
                    };
                    if (newItem.bIsFav)
                    {
                        newItem.IsFavVisible = true;
                        newItem.IsFavNotVisible = false;
                    }
                    else
                    {
                        newItem.IsFavVisible = false;
                        newItem.IsFavNotVisible = true;
                    }

                    // The row starts with the recipe's own bLocked flag. It is forced to false
                    // whenever App.recipeLocked returns false.
                    if (!App.recipeLocked(individualRecipe))
                    {
                        newItem.bLocked = false;
                    }

                    list.Add(newItem);
                }
            }

            // The placeholder has both star flags false so neither star shows. Its id of -1 marks
            // it as not a real recipe.
            if (list.Count == 0 && addBlank == true)
            {
                ItemModel newItem = new ItemModel
                {
                    ImageUrl = "nofavsimage.jpg",
                    tags = null,
                    bIsFav = false,
                    IsFavNotVisible = false,
                    IsFavVisible = false,
                    bLocked = false,
                    bNew = false,
                    bVeg = false,
                    recipeId = -1,
                    FileName = "Create favourites by tapping on the star icon when viewing recipes"
                };
                list.Add(newItem);
            }
        }

        /// <summary>
        /// Walks App.mainRecipes in reverse enumeration order. Each tagarray entry is a group of
        /// '|'-separated alternatives, and a recipe passes only when every group has an alternative
        /// among its tags. For example, with {"dessert", "vegan|vegetarian"} and a recipe tagged
        /// dessert and vegetarian, the first group counts 1. In the second group, vegan misses and
        /// vegetarian hits, so the count reaches 2, which equals the length, and the recipe passes.
        /// An empty tagarray passes every recipe.
        /// </summary>
        public void getList(string[] tagarray, bool addBlank)
        {
            if (list == null)
            {
                list = new ObservableCollection<ItemModel>();
            }
            else
            {
                list.Clear();
            }

            foreach (KeyValuePair<int, recipeItem> pair in App.mainRecipes.Reverse())
            {
                bool bIsItemOk = false;
                recipeItem individualRecipe = pair.Value;

                if (tagarray.Length == 0)
                {
                    //if array is zero add everything
                    bIsItemOk = true;
                }
                else
                {
                    int iCounts = 0;
                    // Each group adds at most one to iCounts because of the breaks.
                    for (int i = 0; i < tagarray.Length; i++)
                    {
                        //an item can contain | seperator for seperate categories
                        //for example category|subcategory and category2|subcategory2 etc
                        //this allows you to use it as a "OR" search
                        string[] strCategoryTags = tagarray[i].Split('|');

                        if (strCategoryTags.Length > 0)
                        {
                            // Alternatives are checked left to right. An empty alternative, as in
                            // "dessert|", satisfies its group when no earlier alternative hit, so
                            // such a group always passes.
                            for (int j = 0; j < strCategoryTags.Length; j++)
                            {
                                if (individualRecipe.tags.Contains(strCategoryTags[j]))
                                {
                                    iCounts++;
                                    break;
                                }
                                else if (strCategoryTags[j].Length == 0)
                                {
                                    //category inccorrectly entered, so break and increment count
                                    iCounts++;
                                    break;
                                }
                            }
                        }
                    }

                    // Equality means every group was satisfied.
                    if (iCounts == tagarray.Length)
                    {
                        //all categories present
                        bIsItemOk = true;
                    }
                }

                if (bIsItemOk)
                {
                    individualRecipe.bIsFav = App.ParseMethods.IsRecipeFavourite(individualRecipe.id);

                    ItemModel newItem = new ItemModel
                    {
                        ImageUrl = FileImageSource.FromFile(individualRecipe.fullImage),
                        bIsFav = individualRecipe.bIsFav,
                        recipeId = individualRecipe.id,
                        FileName = individualRecipe.title,
                        bLocked = individualRecipe.bLocked,
                        bNew = individualRecipe.bNew,
                        bVeg = IsRecipeVeg(individualRecipe.tags),
                        tags = individualRecipe.tags
                    };

                    if (newItem.bIsFav)
                    {
                        newItem.IsFavVisible = true;
                        newItem.IsFavNotVisible = false;
                    }
                    else
                    {
                        newItem.IsFavVisible = false;
                        newItem.IsFavNotVisible= true;
                    }

                    if (!App.recipeLocked(individualRecipe))
                    {
                        newItem.bLocked = false;
                    }

                    list.Add(newItem);
                }
            }

            // This placeholder uses the error image and bLocked true, unlike the favourites
            // placeholder.
            if (list.Count == 0 && addBlank == true)
            {
                ItemModel newItem = new ItemModel
                {
                    ImageUrl = "image_error.png",
                    tags = null,
                    bIsFav = false,
                    IsFavVisible = false,
                    IsFavNotVisible = false,
                    bLocked = true,
                    bNew = false,
                    bVeg = false,
                    recipeId = -1,
                    FileName = "No matching recipes found"
                };
                list.Add(newItem);
            }
        }

        /// <summary>
        /// Does a lower-case substring test against the title, then each name in
        /// tableObtetixntNames, then introText, and stops at the first hit. lowerTerm must already
        /// be lower-case. An empty term matches any recipe because string.Contains("") is true.
        /// </summary>
        private bool IsTermFound(string lowerTerm, recipeItem individualRecipe)
        {
            bool bTermFound = false;
            if (bTermFound == false && individualRecipe.title.ToLower().Contains(lowerTerm))
            {
                bTermFound = true;
            }

            if (bTermFound == false)
            {
                foreach (string obtetixntName in individualRecipe.tableObtetixntNames)
                {
                    //single obtetixnts
                    if (obtetixntName.ToLower().Contains(lowerTerm))
                    {
                        bTermFound = true;
                        break;
                    }
                }
            }

            if (bTermFound == false)
            {
                if (individualRecipe.introText.ToLower().Contains(lowerTerm))
                {
                    bTermFound = true;
                }
            }

            return bTermFound;
        }

        /// <summary>
        /// Walks recipes in forward enumeration order. A recipe is kept when every space-separated
        /// term, or one of its alternative words, is found by IsTermFound.
        /// </summary>
        public void getSearchList(string searchString, bool addBlank)
        {
            if (list == null)
            {
                list = new ObservableCollection<ItemModel>();
            }
            else
            {
                list.Clear();
            }

            // Splitting on single spaces turns doubled or edge spaces into empty terms. Empty
            // terms match every recipe, so they do not narrow the result, and an empty
            // searchString keeps all recipes.
            string[] strListOfSearchTerms = searchString.Split(' ');
            int iCounts = 0;

            foreach (KeyValuePair<int, recipeItem> pair in App.mainRecipes)
            {
                recipeItem individualRecipe = pair.Value;

                // The counter is reset for each recipe because it is declared outside the loop.
                iCounts = 0;
                foreach (string strSearchTerm in strListOfSearchTerms)
                {
                    bool bTermFound = false;

                    string lowerTerm = strSearchTerm.ToLower();

                    bTermFound = IsTermFound(lowerTerm, individualRecipe);

                    //check if any alterantive terms for this search term
                    string[] result;
                    // Alternatives are looked up only after the term itself misses, and the lookup
                    // uses the lower-cased term. For example, "Fish" becomes "fish", which finds
                    // the list, and "salmon" then matches "Salmon Bake".
                    if (bTermFound == false && AlternativeWords.TryGetValue(lowerTerm, out result))
                    {
                        foreach (var termItem in result)
                        {
                            // The check skips the remaining alternatives after one hits. The loop
                            // itself still runs to the end.
                            if (bTermFound == false)
                            {
                                bTermFound = IsTermFound(termItem, individualRecipe);
                            }
                        }
                    }

                    if (bTermFound == true)
                    {
                        iCounts++;
                    }
                }

                // iCounts rises at most once per term, so reaching the term count means every term
                // matched.
                if (iCounts >= strListOfSearchTerms.Length)
                {
                    // The favourite state is written back onto the shared recipe, as in the other
                    // fills.
                    individualRecipe.bIsFav = App.ParseMethods.IsRecipeFavourite(individualRecipe.id);

                    ItemModel newItem = new ItemModel
                    {
                        ImageUrl = FileImageSource.FromFile(individualRecipe.fullImage),
                        bIsFav = individualRecipe.bIsFav,
                        recipeId = individualRecipe.id,
                        FileName = individualRecipe.title,
                        bLocked = individualRecipe.bLocked,
                        bNew = individualRecipe.bNew,
                        bVeg = IsRecipeVeg(individualRecipe.tags),
                        tags = individualRecipe.tags
                    };

                    if (newItem.bIsFav)
                    {
                        newItem.IsFavVisible = true;
                        newItem.IsFavNotVisible = false;
                    }
                    else
                    {
                        newItem.IsFavVisible = false;
                        newItem.IsFavNotVisible = true;
                    }

                    // A row is shown unlocked when App.recipeLocked reports the recipe is not
                    // locked, whatever its stored flag says.
                    if (!App.recipeLocked(individualRecipe))
                    {
                        newItem.bLocked = false;
                    }

                    list.Add(newItem);
                }
            }

            if (list.Count == 0 && addBlank == true)
            {
                ItemModel newItem = new ItemModel
                {
                    ImageUrl = "image_error.png",
                    tags = null,
                    bIsFav = false,
                    bLocked = true,
                    bVeg = false,
                    bNew = false,
                    IsFavNotVisible = false,
                    IsFavVisible = false,
                    recipeId = -1,
                    FileName = "No matching recipes found"
                };
                list.Add(newItem);
            }
        }

        /// <summary>
        /// A grid row bound by the cell templates. Only IsFavVisible and IsFavNotVisible raise
        /// PropertyChanged, so other fields must be set before the row is shown.
        /// </summary>
        public class ItemModel : INotifyPropertyChanged
        {
            private string favouriteKey;
            public ICommand showObtetixntsCommand;
            public ICommand toggleFavCommand;

            /// <summary>
            /// Both commands cast their execute parameter to ItemModel. The bound CommandParameter
            /// must therefore be an ItemModel or null, or the cast throws InvalidCastException.
            /// </summary>
            public ItemModel()
            {
                favouriteKey = String.Empty;
                showObtetixntsCommand = new Command(OnShowObtetixnts);
                toggleFavCommand = new Command(OnFavToggle);
            }

            /// <summary>
            /// This is the bindable read-only view of showObtetixntsCommand.
            /// </summary>
            public ICommand ObtetixntsCommand
            {
                get { return showObtetixntsCommand; }
            }

            /// <summary>
            /// This is the bindable read-only view of toggleFavCommand.
            /// </summary>
            public ICommand FavouritesCommand
            {
                get { return toggleFavCommand; }
            }

            public ImageSource ImageUrl { get; set; }
            public string FileName { get; set; }

            public string[] tags { get; set; }

            public int recipeId { get; set; }
            public bool bIsFav { get; set; }
            public bool bNew { get; set; }
            public bool bLocked { get; set; }
            public bool bVeg { get; set; }


            private bool _isfavvisible;

            /// <summary>
            /// A notification is raised on every set, even when the value is unchanged.
            /// </summary>
            public bool IsFavVisible
            {
                get
                {
                    return _isfavvisible;
                }
                set
                {
                    _isfavvisible = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsFavVisible"));
                }
            }


            private bool _notfavvisible;

            /// <summary>
            /// This is the opposite flag for the non-favourite star. The fill and toggle methods
            /// keep it opposite to IsFavVisible, except on placeholders where both are false.
            /// </summary>
            public bool IsFavNotVisible
            {
                get
                {
                    return _notfavvisible;
                }
                set
                {
                    _notfavvisible = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsFavNotVisible"));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// The sender is this row, while the payload is the command parameter, which may be a
            /// different row. Subscribers must use ItemModel for both sender and argument types to
            /// receive it.
            /// </summary>
            void OnShowObtetixnts(object s)
            {
                MessagingCenter.Send(this, "ShowObtetixntInfo", (ItemModel)s);
            }

            /// <summary>
            /// Sends "favToggle" in the same sender and payload shape as the ingredient message.
            /// </summary>
            void OnFavToggle(object s)
            {
                MessagingCenter.Send(this, "favToggle", (ItemModel)s);
            }
        }
    }
}
