/*
 * Writes a matrix sensor data record as Newtonsoft.Json text into a memory stream, and reads a
 * record of a requested type back from any stream, so SaveRecordToStream output can be fed
 * straight to LoadRecordFromStream.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;

using Newtonsoft.Json;

using MeasuringComponents.Pressure.MatrixSensor;

namespace Helpers
{
    /// <summary>
    /// Converts measuring data records from and to record files (.vprec): the record's runtime type as JSON
    /// </summary>
    public static class SensorDataRecordConverter
    {
        public static async Task<TRecord> LoadRecordFromStream<TRecord>(Stream stream) where TRecord : MatrixSensorDataRecordBase
        {
            // Disposing the reader also closes the caller's stream, so it cannot be reused after
            // loading.
            using (var streamReader = new StreamReader(stream))
            {
                return JsonConvert.DeserializeObject<TRecord>(await streamReader.ReadToEndAsync());
            }
        }

        public static async Task<MemoryStream> SaveRecordToStream(MatrixSensorDataRecordBase record, bool indented)
        {
            var memoryStream = new MemoryStream();
            // leaveOpen keeps memoryStream usable after the writer is disposed, which also flushes
            // it; UTF8Encoding(false) writes no byte order mark.
            using (var streamWriter = new StreamWriter(memoryStream, new UTF8Encoding(false), 4096, true))
            {
                await streamWriter.WriteAsync(
                    JsonConvert.SerializeObject(record, indented ? Formatting.Indented : Formatting.None));
            }
            // Rewinds so the caller reads the JSON from its start.
            memoryStream.Position = 0;
            return memoryStream;
        }
    }
}
