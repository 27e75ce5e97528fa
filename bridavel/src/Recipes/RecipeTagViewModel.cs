/*
 * The filter chips for the recipe list: one TagItem for each tag filter in use, named as
 * FrontPageDataSource names it; with no filter in use a single "All Recipes" chip that removes
 * nothing.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace bridavel.Recipes
{
    public class RecipeTagViewModel
    {
        readonly ObservableCollection<TagItem> tags;

        public RecipeTagViewModel(string[] tagFilters)
        {
            tags = new ObservableCollection<TagItem>();
            refreshTagModel(tagFilters);
        }

        public ObservableCollection<TagItem> getTags()
        {
            return tags;
        }

        public void refreshTagModel(string[] tagFilters)
        {
            tags.Clear();
            foreach (var tag in FrontPageDataSource.GetTagList(true, false))
            {
                if (tagFilters.Contains(tag.Tags))
                {
                    tags.Add(new TagItem { Name = tag.DisplayName, TagId = tag.id });
                }
            }

            if (tags.Count == 0)
            {
                tags.Add(new TagItem { Name = "All Recipes", TagId = -1 });
            }
        }
    }
}
