namespace MeasuringComponents.Pressure.MatrixSensor
{
    /// <summary>
    /// Base of every matrix sensor's measuring data record; derive own record types from it
    /// </summary>
    public class MatrixSensorDataRecordBase
    {
        /// <summary>
        /// Stays null in the empty record returned for a missing record.
        /// </summary>
        public string RecordId { get; set; }
    }
}
