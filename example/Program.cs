// Example: stores a customer and a measuring data record on a VisuPress WebAPI server and lists them back.
// Usage: dotnet run --project example -- <server address> <account> <password>
using System;
using System.Threading.Tasks;
using MeasuringComponents.Pressure.MatrixSensor;
using VisuPress.Authentication;
using VisuPress.CoreTypes;
using WebAPIClientCommunication;

public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        // Returns exit code 2 for a wrong argument count; the later exits return 1 for no
        // connection or a failed store, and 0 when both stores succeed.
        if (args.Length != 3)
        {
            Console.WriteLine("Usage: WebAPIClientExample <server address> <account> <password>");
            return 2;
        }

        // The first argument is the server address, and requests go under the "/api" path; the
        // account and password travel in the user model.
        var client = new VisuPressWebAPIClient(args[0], "/api", new UserModel { AccountId = args[1], Password = args[2] });
        if (!await client.CheckWebAPIServerConnection())
        {
            Console.WriteLine("No connection to the VisuPress WebAPI server at " + args[0]);
            return 1;
        }

        // The non-short-circuit & means the record PUT runs even when the customer POST returns
        // false, so stored is true only if both calls succeed.
        bool stored = await client.Http_PostCustomerAsync("c1", new HumanPatientDataCore { Id = "c1", Name = "Jane Doe" })
                      & await client.Http_PutCustomerRecordAsync("c1", new MatrixSensorDataRecordBase { RecordId = "r1" });
        Console.WriteLine("Stored customer c1 and record r1: " + stored);

        // A null list becomes an empty one, so nothing is printed instead of the loop failing.
        foreach (var customer in await client.Http_GetCustomerListAsync() ?? new())
            Console.WriteLine("Customer " + customer.Id + ": " + customer.Name);
        foreach (var record in await client.Http_GetCustomerRecordListAsync("c1") ?? new())
            Console.WriteLine("Record of c1: " + record.RecordId);
        // Only the store result sets the exit code; the listings never change it.
        return stored ? 0 : 1;
    }
}
