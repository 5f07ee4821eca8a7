namespace VisuPress.CoreTypes
{
    /// <summary>
    /// A function call sent by the WebAPI server to its subscribers
    /// </summary>
    public class FunctionCallInfo
    {
        public string FunctionName { get; set; }
    }
}
