using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VisuPress.CoreTypes ;
using MeasuringComponents.Pressure.MatrixSensor ;

namespace WebAPIClientCommunication
{
    public interface IRecordDataClient
    {
        /// <summary>
        /// Http api function to request customer's complete shortinfo's over measuring data records.
        /// 
        /// Measuring data records are loaded from file system by a certain customer's identifier.
        /// </summary>
        /// <param name="id">Customer's identifier</param>
        /// <returns>List of RecordShortInfo readen out from file system</returns>
        Task<List<RecordShortInfo> >  Http_GetCustomerRecordListAsync(string id);

        /// <summary>
        /// Http api function to request customer's parent record's complete child (shortinfo's) over measuring data records.
        /// 
        /// Measuring data records are loaded from file system by a certain customer's identifier.
        /// </summary>
        /// <param name="id">Customer's identifier</param>
        /// <param name="parentRecordId">Parent record's identifier</param>
        /// <returns>List of RecordShortInfo readen out from file system</returns>
        Task<List<RecordShortInfo>> Http_GetCustomerChildRecordListAsync(string id, string parentRecordId);



        /// <summary>
        /// Http api function to request customer's measuring data record shortinfo by a certain customer's identifier and data record identifier.
        /// </summary>
        /// <param name="id">Customer's identifier</param>
        /// <param name="recordid">Record's identifier</param>
        /// <returns>RecordInfoCore readen out from file system</returns>
        Task<RecordInfoCore>   Http_GetCustomerRecordInfoAsync(string id, string recordid) ;

        /// <summary>
        /// Http api function to request customer's measuring data child (and all children of the searched data record) record's shortinfo by a certain customer's identifier, a parent data record and data record's identifier.
        /// </summary>
        /// <param name="id">Customer's identifier</param>
        /// <param name="parentRecordId">A measuring data reocrd's identifier</param>
        /// <param name="childRecordId">The measuring data record's child </param>
        /// <returns>RecordInfoCore</returns>
        Task<RecordInfoCore>   Http_GetCustomerChildRecordInfoAsync(string id, string parentRecordId, string childRecordId);

        /// <summary>
        /// Http api function to request a customer's measuring data record by itd id.
        /// </summary>
        /// <param name="id">Customer's identifier</param>
        /// <param name="recordid">Record's identifier</param>
        /// <returns>Customer measuring data record read out from file system</returns>
        Task<TVisuPressDataRecord> Http_GetCustomerRecordAsync<TVisuPressDataRecord>(string id, string recordid) where TVisuPressDataRecord : MatrixSensorDataRecordBase, new() ;

        /// <summary>
        /// Http api function to request a customer's measuring data child record by itd id.
        /// </summary>
        /// <param name="id">Customer's identifier</param>
        /// <param name="parentRecordId">A stored measuring data reocrd's identifier</param>
        /// <param name="childRecordId">The measuring data record's (or any parent of ) childs id</param>
        /// <returns>Customer measuring data record read out from file system</returns>
        Task<TVisuPressDataRecord> Http_GetCustomerChildRecordAsync<TVisuPressDataRecord>(string id, string parentRecordId, string childRecordId) where TVisuPressDataRecord : MatrixSensorDataRecordBase, new();

        /// <summary>
        /// Http api function to update (or create) a customer's measuring data record by their identifier.
        /// </summary>
        /// <param name="id">Customer's identifier</param>
        /// <param name="record">The measuring data record to be stored or updated</param>
        /// <returns>True if success otherwise false</returns>
        Task<bool> Http_PutCustomerRecordAsync<TVisuPressDataRecord>(string id, TVisuPressDataRecord record) where TVisuPressDataRecord : MatrixSensorDataRecordBase, new() ;

        /// <summary>
        /// Http api function to update (or create) a customer's measuring data child record by their identifier and measuring data record as (future) parent identifier.
        /// </summary>
        /// <param name="id">Customer's identifier</param>
        /// <param name="parentRecordId">Measuring data record's as future parents identifier</param>
        /// <param name="record">The parent measuring data record to be stored or updated</param>
        /// <returns>True if success otherwise false</returns>
        Task<bool> Http_PutCustomerChildRecordAsync<TVisuPressDataRecord>(string id, string parentRecordId, TVisuPressDataRecord record) where TVisuPressDataRecord : MatrixSensorDataRecordBase, new();


        /// <summary>
        /// Http api function to delete a customer's measuring data record by itd id.
        /// </summary>
        /// <param name="id">Customer's identifier</param>
        /// <param name="recordid">Record's identifier</param>
        /// <returns>True if success otherwise false</returns>
        Task<bool> Http_DeleteCustomerRecordAsync(string id, string recordid);

        /// <summary>
        /// Http api function to delete a certain measurement data child record of a certain customer's measuring data record by this id.
        /// </summary>
        /// <param name="id">Customer's identifier</param>
        /// <param name="parentRecordId">Measuring data record's identifier</param>
        /// <param name="childRecordId">Customer's measuring data child identifier</param>
        /// <returns>True if success otherwise false</returns>
        Task<bool> Http_DeleteCustomerChildRecordAsync(string id, string parentRecordId, string childRecordId);

        /// <summary>
        /// Http api function to delete all measurement data child record of a certain customer's measuring data record by this id.
        /// </summary>
        /// <param name="id">Customer's identifier</param>
        /// <param name="parentRecordId">Measuring data record's identifier</param>
        /// <returns>True if success otherwise false</returns>
        Task<bool> Http_DeleteAllCustomerChildRecordsAsync(string id, string parentRecordId );




        /// <summary>
        /// Http api function to deploy a certain customer's record's pdf report to WebAPI server's file system.
        /// </summary>
        /// <param name="id">Customers identifier</param>
        /// <param name="recordid">Measuring data record's identifier</param>
        /// <param name="reportFileAsByteArray">PDF report file as readen out byte array</param>
        /// <returns>True if success otherwise false</returns>
        Task<bool> Http_PutCustomerRecordPdfReportAsync(string id, string recordid, byte[] reportFileAsByteArray);

        /// <summary>
        /// Http api function to deploy a certain customer's record's child record's pdf report to WebAPI server's file system.
        /// </summary>
        /// <param name="id">Customers identifier</param>
        /// <param name="parentRecordId">Parent record's identifier</param>
        /// <param name="childRecordId">Measuring data record's identifier</param>
        /// <param name="reportFileAsByteArray">PDF report file as readen out byte array</param>
        /// <returns>True if success otherwise false</returns>
        Task<bool> Http_PutCustomerChildRecordPdfReportAsync(string id, string parentRecordId, string childRecordId, byte[] reportFileAsByteArray);


        /// <summary>
        /// Http api function to obtain a certain customer's record's pdf report from WebAPI server's file system.
        /// </summary>
        /// <param name="id">Customers identifier</param>
        /// <param name="recordid">Measuring data record's identifier</param>
        /// <returns>The pdf report file that was transfered by Http, null if action fails</returns>
        Task<byte[]>    Http_GetCustomerRecordPdfReportAsync(string id, string recordid);

        /// <summary>
        /// Http api function to obtain a certain customer's record's child record's pdf report from WebAPI server's file system.
        /// </summary>
        /// <param name="id">Customers identifier</param>
        /// <param name="parentRecordId">Parent record's identifier</param>
        /// <param name="childRecordId">Measuring data record's identifier</param>
        /// <returns>The pdf report file that was transfered by Http, null if action fails</returns>
        Task<byte[]>    Http_GetCustomerChildRecordPdfReportAsync(string id, string parentRecordId, string childRecordId);


        /// <summary>
        /// Http api function to delete a certain customer's record's measuring data record's pdf report on WebAPI server's file system by their id's.
        /// </summary>
        /// <param name="id">Customers identifier</param>
        /// <param name="recordid">Measuring data record's identifier</param>
        /// <returns>True if success otherwise false</returns>
        Task<bool>      Http_DeleteCustomerRecordPdfReportAsync(string id, string recordid);

        /// <summary>
        /// Http api function to delete a certain customer's record's child measuring data record's pdf report on WebAPI server's file system by their id's.
        /// </summary>
        /// <param name="id">Customers identifier</param>
        /// <param name="parentRecordId">Parent record's identifier</param>
        /// <param name="childRecordId">Measuring data record's identifier</param>
        /// <returns>True if success otherwise false</returns>
        Task<bool> Http_DeleteCustomerChildRecordPdfReportAsync(string id, string parentRecordId, string childRecordId);


        /// <summary>
        /// Check's for connection state to current WebAPI server instance
        /// if no connection is given Check reachability is requested and 
        /// if an server is reachable current server WebAPIPrefix is updated
        /// </summary>
        /// <returns>True if server connection is given otherwise false</returns>
        Task<bool>  CheckWebAPIServerConnection();

        /// <summary>
        /// WebAPIPrefix URI that is used to communicate with WebAPI server instance.
        /// 
        /// This property could be modified using Task<bool> CheckWebAPIServerConnection() API function
        /// </summary>
        string   WebAPIPrefix                                           { get; set; }

        /// <summary>
        /// This function client verion that works together with WebAPI version  == this.APIVersion
        /// </summary>
        Version  APIVersion                                             { get; }

        /// <summary>
        /// Http api function to clean up existing memory data cache.
        ///     if the GUID empty != Guid.Empty only data in this UID folder will be cleared up
        ///     else memory data will be cleared up entirely
        /// </summary>
        /// <returns>True if success otherwise false</returns>
        Task<bool>  Http_CleanUpDatabaseAsync();

        /// <summary>
        /// Http api function to obtain database time stamp indicating when for the last time the memory data cache was cleared up automatically
        ///     if the GUID empty != Guid.Empty only data in this UID folder will be cleared up
        ///     else memory data will be cleared up entirely
        /// </summary>
        /// <returns>time stamp time for last automatic clean up by ticks (Environment.TickCount) value -1 if no automatic clean up was initiated within current up time</returns>
        Task<long>  Http_GetDatabaseCleanUpSettingAsync();
    }
}
