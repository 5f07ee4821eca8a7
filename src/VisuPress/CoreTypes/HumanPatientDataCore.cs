namespace VisuPress.CoreTypes
{
    /// <summary>
    /// A customer's (human patient's) core master data
    /// </summary>
    public class HumanPatientDataCore
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
