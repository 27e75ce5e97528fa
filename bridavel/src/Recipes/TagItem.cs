/*
 * One filter chip above the recipe list: the tag's display name and its NewMasterTag id
 * (-1 for a chip that removes nothing).
 */
namespace bridavel.Recipes
{
    public class TagItem
    {
        public string Name { get; set; }
        public int TagId { get; set; }
    }
}
