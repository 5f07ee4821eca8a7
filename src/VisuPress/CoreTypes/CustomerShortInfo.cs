namespace VisuPress.CoreTypes
{
    /// <summary>
    /// Short information over a customer's master data
    /// </summary>
    public class CustomerShortInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
