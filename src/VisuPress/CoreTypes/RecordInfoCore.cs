namespace VisuPress.CoreTypes
{
    /// <summary>
    /// Core information over a measuring data record
    /// </summary>
    public class RecordInfoCore
    {
        public string RecordId { get; set; }
    }
}
