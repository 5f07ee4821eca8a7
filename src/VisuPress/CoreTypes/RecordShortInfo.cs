namespace VisuPress.CoreTypes
{
    /// <summary>
    /// Short information over a measuring data record
    /// </summary>
    public class RecordShortInfo
    {
        public string RecordId { get; set; }
    }
}
