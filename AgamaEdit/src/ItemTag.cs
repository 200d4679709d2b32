namespace NorriZo
{
    /// <summary>
    /// Tags a row of an item grid with the item's name and the value index it shows (-1 = whole item).
    /// </summary>
    public class ItemTag
    {
        public string ItemName;
        public int Index;

        public ItemTag(string itemName, int index)
        {
            this.ItemName = itemName;
            this.Index = index;
        }
    }
}
