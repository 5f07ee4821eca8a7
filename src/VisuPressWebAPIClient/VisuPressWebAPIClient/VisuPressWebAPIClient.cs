/*
 * Wraps a REST web API behind five client interfaces: customer master data and images, measurement
 * records with their child records and PDF reports, server functions, login, and user accounts.
 * Every call builds a relative URI from WebAPIPrefix plus a resource path and sends it through one
 * of two HttpClient instances that share one base address. WebAPIDataBaseClient handles ordinary
 * request/response calls. WebAPIFunctionsClient has no timeout and carries the long-lived
 * function-call stream read by SubscribeFunctionsAPI. The constructor can log in first and attach
 * the returned token to both clients, so later calls rely on that order. Most methods catch
 * exceptions, log them and return null, false, default or -1; a non-success status gives the same
 * result without a log entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using VisuPress;
using VisuPress.Authentication;
using VisuPress.CoreTypes;
using VisuPress.Logging;

using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;

using Helpers;


namespace WebAPIClientCommunication
{
  /// <summary>
  /// All methods are virtual except Http_PostLoginForJwtAsync and APIVersion, and so are the client
  /// and dispatcher properties, so a subclass can replace the HttpClient instances or the
  /// dispatcher. The only state is the two clients, the prefix and the event.
  /// </summary>
  public class VisuPressWebAPIClient : IMasterDataClient, 
                                       IRecordDataClient,
                                       IFunctionsClient,
                                       ILoginClient,
                                       IUserDataClient
  {
    /// <summary>
    /// The constructor uses this once, as the data client's HttpClient.Timeout. Record transfers
    /// and deletions read it again for each per-call CancellationTokenSource. Changing it after
    /// construction affects only those tokens, not the client timeout already set.
    /// </summary>
    public TimeSpan TIMEOUT_LONGTERM_OPERATIONS = TimeSpan.FromMinutes(30);


    #region Constructors

    /// <summary>
    /// serverHostAddress must be an absolute URI string, or new Uri throws before any client is
    /// usable. apiPrefix is placed in front of every resource path. For example, prefix "/api" and
    /// resource "/customers" give "/api/customers", resolved against the base address. When
    /// authorizedUser is given, the constructor blocks until the login request has finished.
    /// </summary>
    public VisuPressWebAPIClient(
      string serverHostAddress, 
      string apiPrefix,
      UserModel authorizedUser = null)
    {
      WebAPIDataBaseClient = new HttpClient();
      WebAPIDataBaseClient.BaseAddress = new Uri(serverHostAddress);
      WebAPIDataBaseClient.DefaultRequestHeaders.Accept.Clear();
      WebAPIDataBaseClient.DefaultRequestHeaders.Accept.Add(
          new MediaTypeWithQualityHeaderValue("application/json"));
      // Both clients accept JSON only. The data client's 30-minute ceiling replaces the 100-second
      // HttpClient default, which gives large record uploads and downloads room to finish.
      WebAPIDataBaseClient.Timeout = TIMEOUT_LONGTERM_OPERATIONS;

      // The prefix must be set before the login below, because Http_PostLoginForJwtAsync builds
      // its URI from WebAPIPrefix.
      WebAPIPrefix = apiPrefix;

      WebAPIFunctionsClient = new HttpClient();
      WebAPIFunctionsClient.BaseAddress = new Uri(serverHostAddress);
      WebAPIFunctionsClient.DefaultRequestHeaders.Accept.Clear();
      WebAPIFunctionsClient.DefaultRequestHeaders.Accept.Add(
          new MediaTypeWithQualityHeaderValue("application/json"));
      // This client never times out because SubscribeFunctionsAPI keeps its response body open and
      // reads function calls from it for as long as the server keeps sending.
      WebAPIFunctionsClient.Timeout = System.Threading.Timeout.InfiniteTimeSpan;

      if (authorizedUser != null)
      {
        // The login runs on a thread-pool task and the constructor blocks on it. The async
        // continuations therefore do not need the caller's synchronization context, which a direct
        // GetResult on the UI thread would wait for.
        var jwtTask = Task.Run(async () => 
            { return await Http_PostLoginForJwtAsync(authorizedUser); });
        var jwt = jwtTask.GetAwaiter().GetResult(); 

        // Both clients receive the same token, so function calls are authenticated like data
        // calls. The login request itself went out before either header existed.
        WebAPIDataBaseClient.DefaultRequestHeaders.Authorization =
          new AuthenticationHeaderValue("Bearer", jwt);

        WebAPIFunctionsClient.DefaultRequestHeaders.Authorization = 
          new AuthenticationHeaderValue("Bearer", jwt);
      }
    }
    #endregion

    #region IMasterDataClient Member

    /// <summary>
    /// Backing field for WebAPIPrefix. A null prefix formats as empty text in string.Format, which
    /// leaves only the resource path in the URI.
    /// </summary>
    private string m_ApiPrefix;
    /// <summary>
    /// Backing field for WebAPIDataBaseClient, assigned once in the constructor.
    /// </summary>
    private HttpClient m_WebAPIDataBaseClient;

    /// <summary>
    /// Returns the raw /customers response as an untyped JArray. It returns null on a non-success
    /// status or on any exception, including a body that is not a JSON array, which JArray.Parse
    /// rejects by throwing.
    /// </summary>
    public virtual async Task<JArray> Http_GetCustomerJsonArrayAsync()
    {
      JArray resultCustomerArray = null;
      try
      {
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, "/customers");

        var response = await WebAPIDataBaseClient.GetAsync(requestUri);
        if (response.IsSuccessStatusCode)
        {
          resultCustomerArray = JArray.Parse(
            await response.Content.ReadAsStringAsync());
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_GetCustomerJsonArrayAsync() failed!", ex);
      }

      return resultCustomerArray;
    }


    /// <summary>
    /// Uses the same endpoint as Http_GetCustomerJsonArrayAsync but binds the body to
    /// CustomerShortInfo objects through ReadAsAsync. If the body deserializes to null, the ?.
    /// yields null rather than an empty list. Callers should therefore treat null as failure or an
    /// empty body, and an empty list as a server with no customers.
    /// </summary>
    public virtual async Task<List<CustomerShortInfo>> Http_GetCustomerListAsync()
    {
      List<CustomerShortInfo> resultCustomerList = null;
      try
      {
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, "/customers");

        var response = await WebAPIDataBaseClient.GetAsync(requestUri);
        if (response.IsSuccessStatusCode)
        {
          resultCustomerList = (await response.Content.ReadAsAsync<IEnumerable<CustomerShortInfo>>())?.ToList();
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_GetCustomerListAsync() failed!", ex);
      }

      return resultCustomerList;
    }


    public virtual async Task<CustomerShortInfo> Http_GetCustomerShortInfoAsync(string id)
    {
      // A null or empty id returns before any request, so a path such as
      // "/customers//masterdata/info" is never sent. The id is concatenated into the path as
      // given, with no escaping.
      if ((null == id) || (id == ""))
      {
        return null;
      }

      CustomerShortInfo resultCustomerShortInfo = null;
      try
      {
        string resource = "/customers/" + id + "/masterdata/info";
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        var response = await WebAPIDataBaseClient.GetAsync(requestUri);
        if (response.IsSuccessStatusCode)
        {
          resultCustomerShortInfo = await response.Content.ReadAsAsync<CustomerShortInfo>();
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_GetCustomerAsync() failed!", ex);
      }

      return resultCustomerShortInfo;
    }



    /// <summary>
    /// Reads full master data from "/customers/{id}/masterdata". Http_GetCustomerShortInfoAsync
    /// reads the shorter "/info" sub-resource of the same path.
    /// </summary>
    public virtual async Task<HumanPatientDataCore> Http_GetCustomerAsync(string id)
    {
      if ((null == id) || (id == ""))
      {
        return null;
      }

      HumanPatientDataCore resultCustomer = null;
      try
      {
        string resource = "/customers/" + id + "/masterdata";
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        var response = await WebAPIDataBaseClient.GetAsync(requestUri);
        if (response.IsSuccessStatusCode)
        {
          resultCustomer = await response.Content.ReadAsAsync<HumanPatientDataCore>();
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_GetCustomerAsync() failed!", ex);
      }
      return resultCustomer;
    }


    /// <summary>
    /// POSTs the customer as JSON to the same masterdata path that Http_GetCustomerAsync reads, so
    /// the two round-trip a HumanPatientDataCore. It returns true only for a 2xx status. A null or
    /// empty id, or a null customer, returns false without a request.
    /// </summary>
    public virtual async Task<Boolean> Http_PostCustomerAsync(string id,
                                               HumanPatientDataCore customer)
    {
      if ((null == id) || (id == ""))
      {
        return false;
      }

      if (null == customer)
      {
        return false;
      }

      try
      {
        string resource = "/customers/" + id + "/masterdata";
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);
        string jsonCustomer = JsonConvert.SerializeObject(customer);
        if (null == jsonCustomer)
        {
          await Logger.LogErrorAsync(
              string.Format("Http_PostCustomerAsync({0}) failed! " +
                  "Could not serialize customer object.", id));
        }

        // StringContent with an explicit encoding starts with a text/plain content type carrying a
        // UTF-8 charset, which the header assignment below replaces.
        HttpContent httpContent = new StringContent(jsonCustomer, System.Text.Encoding.UTF8);
        if (null == httpContent)
        {
          await Logger.LogErrorAsync(
              string.Format("Http_PostCustomerAsync({0}) failed! " +
                  "Could not create HttpContent.", id));
        }

        // Replacing the header drops the charset parameter. The server sees plain
        // application/json, while the body bytes stay UTF-8.
        httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

        var response = await WebAPIDataBaseClient.PostAsync(requestUri, httpContent);

        if (response.IsSuccessStatusCode)
        {
          return true;
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_PostCustomerAsync() failed!", ex);
      }
      return false;
    }




    /// <summary>
    /// DELETE on "/customers/{id}" returns true for any 2xx status. It has no per-call token, so
    /// only the data client's 30-minute timeout bounds it.
    /// </summary>
    public virtual async Task<bool> Http_DeleteCustomerAsync(string id)
    {
      if ((null == id) || (id == ""))
      {
        return false;
      }
      try
      {
        string resource = "/customers/" + id;
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        var response = await WebAPIDataBaseClient.DeleteAsync(requestUri);

        if (response.IsSuccessStatusCode)
        {
          return true;
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_DeleteCustomerAsync(" + id + ") failed!", ex);
      }
      return false;
    }



    /// <summary>
    /// A 200 response is decoded into a frozen BitmapImage, and a 404 means the customer has no
    /// image. Every other status, and any exception, also ends in the final null, so the return
    /// value alone cannot separate "no image" from failure.
    /// </summary>
    public virtual async Task<BitmapImage> Http_GetCustomerImageAsync(string id)
    {
      if ((null == id) || (id == ""))
      {
        return null;
      }

      try
      {
        string resource = "/customers/" + id + "/image";
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        var response = await WebAPIDataBaseClient.GetAsync(requestUri);

        // The status is compared with OK exactly, so other 2xx codes such as 204 skip both
        // branches and reach the final null.
        var statusCode = response.StatusCode;
        if (statusCode == HttpStatusCode.OK)
        {
          // After ConfigureAwait(false) the rest of the method may run on a thread-pool thread
          // rather than the caller's. The image is frozen below for that reason.
          using (var fileStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
          {
            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
            {
              await fileStream.CopyToAsync(memoryStream);
              // Copying into a MemoryStream and rewinding to 0 gives BitmapImage a seekable stream
              // that starts at the first byte of the image.
              memoryStream.Position = 0;

              BitmapImage resultImage = new BitmapImage();
              resultImage.BeginInit();
              resultImage.StreamSource = memoryStream;
              // OnLoad makes EndInit read the whole stream at once. The using block can then
              // dispose the MemoryStream right after the return without losing the pixel data.
              resultImage.CacheOption = BitmapCacheOption.OnLoad;
              resultImage.EndInit();
              // Freezing makes the image read-only, so threads other than the one that built it,
              // such as the UI thread, can use it.
              resultImage.Freeze();

              return resultImage;
            }
          }
        }
        else if (statusCode == HttpStatusCode.NotFound)
        {
          // OK! Just no image!
          return null;
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_GetCustomerImageAsync() failed!", ex);
      }
      return null;
    }



    /// <summary>
    /// Re-encodes the image as PNG and uploads it with PUT as the multipart field "imageFile".
    /// strFileName changes only the file name of that part, not the encoding. For example,
    /// "photo.jpg" still carries PNG bytes.
    /// </summary>
    public virtual async Task<Boolean> Http_PutCustomerImageAsync(string id,
                                                BitmapImage image, 
                                                string strFileName = null)
    {
      if ((null == id) || (id == ""))
      {
        return false;
      }

      if (null == image)
      {
        return false;
      }

      try
      {
        string resource = "/customers/" + id + "/image";
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        string uploadName = "personal_image.png";
        if (strFileName != null)
        {
          uploadName = strFileName;
        }

        using (var form = new MultipartFormDataContent())
        {
          using (MemoryStream stream = new MemoryStream())
          {
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            // BitmapFrame.Create wraps the source image so the encoder can take it as its single
            // frame. Save then writes the PNG bytes into stream.
            encoder.Frames.Add(BitmapFrame.Create(image));
            encoder.Save(stream);

            // After Save, the position of stream sits at its end. ToArray copies the bytes into a
            // fresh stream at position 0, so the part sends the whole PNG.
            using (HttpContent httpContent = new StreamContent(new MemoryStream(stream.ToArray())))
            {
              form.Add(httpContent, "imageFile", uploadName);

              var response = await WebAPIDataBaseClient.PutAsync(requestUri, form);
              if (response.IsSuccessStatusCode)
              {
                return true;
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_PostCustomerAsync() failed!", ex);
      }

      return false;
    }




    /// <summary>
    /// DELETE on the same "/customers/{id}/image" path that the image getter and upload use. It
    /// returns true for any 2xx status.
    /// </summary>
    public virtual async Task<Boolean> Http_DeleteCustomerImageAsync(string id)
    {
      if ((null == id) || (id == ""))
      {
        return false;
      }
      try
      {
        string resource = "/customers/" + id + "/image";
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        var response = await WebAPIDataBaseClient.DeleteAsync(requestUri);

        if (response.IsSuccessStatusCode)
        {
          return true;
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_DeleteCustomerImageAsync(" + id + ") failed!", ex);
      }

      return false;
    }




    #endregion


    #region IRecordDataClient Member






    /// <summary>
    /// Lists the top-level records of a customer from "/customers/{id}/records". Child records are
    /// fetched separately for each parent through Http_GetCustomerChildRecordListAsync. Like the
    /// customer list, a null body yields null rather than an empty list.
    /// </summary>
    public virtual async Task<List<RecordShortInfo>> Http_GetCustomerRecordListAsync(string id)
    {
      if ((null == id) || (id == ""))
      {
        return null;
      }

      List<RecordShortInfo> resultRecordList = null;
      try
      {
        string resource = "/customers/" + id + "/records";
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        var response = await WebAPIDataBaseClient.GetAsync(requestUri);
        if (response.IsSuccessStatusCode)
        {
          resultRecordList = (await response.Content.ReadAsAsync<IEnumerable<RecordShortInfo>>())?.ToList();
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_GetCustomerRecordListAsync() failed!", ex);
      }

      return resultRecordList;
    }



    /// <summary>
    /// Both ids must be non-empty. The path nests the parent under the customer:
    /// "/customers/{id}/records/{parentRecordId}/childrecords".
    /// </summary>
    public virtual async Task<List<RecordShortInfo>> Http_GetCustomerChildRecordListAsync(string id,
                                                                        string parentRecordId)
    {
      if ((null == id) || (id == ""))
      {
        return null;
      }

      if ((null == parentRecordId) || (parentRecordId == ""))
      {
        return null;
      }

      List<RecordShortInfo> resultChildRecordList = null;
      try
      {
        string resource = "/customers/" + id + "/records/" + parentRecordId + "/childrecords";
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        var response = await WebAPIDataBaseClient.GetAsync(requestUri);
        if (response.IsSuccessStatusCode)
        {
          resultChildRecordList = (await response.Content.ReadAsAsync<IEnumerable<RecordShortInfo>>())?.ToList();
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_GetCustomerChildRecordListAsync() failed!", ex);
      }

      return resultChildRecordList;
    }




    /// <summary>
    /// Reads only the metadata at ".../records/{recordid}/info", not the record file. It therefore
    /// has no per-call token, unlike Http_GetCustomerRecordAsync.
    /// </summary>
    public virtual async Task<RecordInfoCore> Http_GetCustomerRecordInfoAsync(string id, 
        string recordid)
    {
      if ((null == id) || (id == ""))
      {
        return null;
      }

      if ((null == recordid) || (recordid == ""))
      {
        return null;
      }

      RecordInfoCore resultRecord = null;
      try
      {
        string resource = "/customers/" + id + "/records/" + recordid + "/info";
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        var response = await WebAPIDataBaseClient.GetAsync(requestUri);
        if (response.IsSuccessStatusCode)
        {
          resultRecord = await response.Content.ReadAsAsync<RecordInfoCore>();
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_GetCustomerRecordInfoAsync() failed!", ex);
      }
      return resultRecord;
    }


    /// <summary>
    /// Unlike the parent variant, this passes a token that cancels after
    /// TIMEOUT_LONGTERM_OPERATIONS. With both values at 30 minutes by default, whichever of the
    /// client timeout and the token fires first ends the call.
    /// </summary>
    public virtual async Task<RecordInfoCore> Http_GetCustomerChildRecordInfoAsync(string id,
        string parentRecordId, string childRecordId)
    {
      if ((null == id) || (id == ""))
      {
        return null;
      }

      if ((null == parentRecordId) || (parentRecordId == ""))
      {
        return null;
      }

      if ((null == childRecordId) || (childRecordId == ""))
      {
        return null;
      }

      RecordInfoCore resultRecord = null;
      try
      {
        string resource = "/customers/" + id + "/records/" + parentRecordId + "/childrecords/" + childRecordId+"/info";
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        // The countdown starts when the source is created. GetAsync buffers the whole body by
        // default, so the download falls inside the 30 minutes, while the ReadAsAsync that follows
        // is not bound to the token.
        CancellationTokenSource cancelTokenSource = new CancellationTokenSource(TIMEOUT_LONGTERM_OPERATIONS);
        var response = await WebAPIDataBaseClient.GetAsync(requestUri, cancelTokenSource.Token);
        if (response.IsSuccessStatusCode)
        {
          resultRecord = await response.Content.ReadAsAsync<RecordInfoCore>();
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_GetCustomerRecordInfoAsync() failed!", ex);
      }
      return resultRecord;
    }


    /// <summary>
    /// Downloads a record file and returns what SensorDataRecordConverter.LoadRecordFromStream
    /// yields for the body stream. An empty id or recordid gives default. A 404 gives a freshly
    /// constructed, unloaded instance. Any other status or an exception gives default. Callers can
    /// therefore tell "not on the server" (an instance) apart from failure (default).
    /// </summary>
    public virtual async Task<TVisuPressDataRecord> Http_GetCustomerRecordAsync<TVisuPressDataRecord>(
        string id, string recordid) where TVisuPressDataRecord : MatrixSensorDataRecordBase, new()
    {
      if ((null == id) || (id == ""))
      {
        return default(TVisuPressDataRecord);
      }

      if ((null == recordid) || (recordid == ""))
      {
        return default(TVisuPressDataRecord);
      }

      try
      {
        // The instance is built before the request so the 404 branch has a non-default value to
        // return. The new() constraint allows this.
        TVisuPressDataRecord resultRecord = new TVisuPressDataRecord();
        string resource = "/customers/" + id + "/records/" + recordid;
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        CancellationTokenSource cancelTokenSource = new CancellationTokenSource(TIMEOUT_LONGTERM_OPERATIONS);
        var response = await WebAPIDataBaseClient.GetAsync(requestUri, cancelTokenSource.Token);

        var statusCode = response.StatusCode;
        // Only an exact 200 loads from the stream. Other 2xx codes fall through to default at the
        // end.
        if (statusCode == HttpStatusCode.OK)
        {
          using (var fileStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
          {
            resultRecord =
                await SensorDataRecordConverter.LoadRecordFromStream<TVisuPressDataRecord>(fileStream);
          }
          return resultRecord;
        }
        else if (statusCode == HttpStatusCode.NotFound)
        {
          return resultRecord;
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_GetCustomerRecordAsync<TVisuPressDataRecord>() failed!", ex);
      }
      return default(TVisuPressDataRecord);
    }


    /// <summary>
    /// Same case handling as Http_GetCustomerRecordAsync: default for empty ids or failure, an
    /// empty instance for 404, a loaded record for 200. The path is
    /// ".../records/{parentRecordId}/childrecords/{childRecordId}".
    /// </summary>
    public virtual async Task<TVisuPressDataRecord> Http_GetCustomerChildRecordAsync<TVisuPressDataRecord>(
       string id, string parentRecordId, string childRecordId) where TVisuPressDataRecord : MatrixSensorDataRecordBase, new()
    {
      if ((null == id) || (id == ""))
      {
        return default(TVisuPressDataRecord);
      }

      if ((null == parentRecordId) || (parentRecordId == ""))
      {
        return default(TVisuPressDataRecord);
      }

      if ((null == childRecordId) || (childRecordId == ""))
      {
        return default(TVisuPressDataRecord);
      }

      try
      {
        TVisuPressDataRecord resultRecord = new TVisuPressDataRecord();
        string resource = "/customers/" + id + "/records/" + parentRecordId + "/childrecords/" + childRecordId;
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        CancellationTokenSource cancelTokenSource = new CancellationTokenSource(TIMEOUT_LONGTERM_OPERATIONS);
        var response = await WebAPIDataBaseClient.GetAsync(requestUri, cancelTokenSource.Token);
       
        var statusCode = response.StatusCode;
        if (statusCode == HttpStatusCode.OK)
        {
          using (var fileStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
          {
            resultRecord =
                await SensorDataRecordConverter.LoadRecordFromStream<TVisuPressDataRecord>(fileStream);
          }
          return resultRecord;
        }
        else if (statusCode == HttpStatusCode.NotFound)
        {
          return resultRecord;
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_GetCustomerRecordAsync<TVisuPressDataRecord>() failed!", ex);
      }
      return default(TVisuPressDataRecord);
    }


    /// <summary>
    /// Converts the record with SensorDataRecordConverter.SaveRecordToStream and PUTs it as the
    /// multipart field "recordFile" to the records collection. The URI names only the collection.
    /// The record's id travels in the part's file name, e.g. RecordId "abc" gives "abc.vprec".
    /// </summary>
    public virtual async Task<Boolean> Http_PutCustomerRecordAsync<TVisuPressDataRecord>(string id,
                                             TVisuPressDataRecord record) where TVisuPressDataRecord : MatrixSensorDataRecordBase,
                                                                                          new()
    {
      if ((null == id) || (id == ""))
      {
        return false;
      }

      if (null == record)
      {
        return false;
      }

      try
      {
        string resource = "/customers/" + id + "/records";
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        using (var form = new MultipartFormDataContent())
        {
          using (var memoryStream = await SensorDataRecordConverter.SaveRecordToStream(record, false))
          {
            // A null stream from the converter ends the upload with false, and no request is sent.
            if (memoryStream == null) return false;
            // StreamContent sends from the stream's current position, so the converter must return
            // the stream positioned at the record's first byte.
            using (HttpContent httpContent = new StreamContent(memoryStream))
            {
              form.Add(httpContent, "recordFile", record.RecordId + ".vprec");
              // The token and the data client's timeout both default to 30 minutes and cover the
              // upload. The response is not read beyond its status code.
              CancellationTokenSource cancelTokenSource = new CancellationTokenSource(TIMEOUT_LONGTERM_OPERATIONS);
              var response = await WebAPIDataBaseClient.PutAsync(requestUri, form, cancelTokenSource.Token);
              if (response.IsSuccessStatusCode)
              {
                return true;
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_PutCustomerRecordAsync<TVisuPressDataRecord>() failed!", ex);
      }

      return false;
    }



    /// <summary>
    /// Same upload as Http_PutCustomerRecordAsync, with field "recordFile" and file name
    /// "{RecordId}.vprec". The target is the childrecords collection of parentRecordId, which must
    /// be non-empty.
    /// </summary>
    public virtual async Task<Boolean> Http_PutCustomerChildRecordAsync<TVisuPressDataRecord>(string id,
                                                    string parentRecordId,
                                                    TVisuPressDataRecord record) where TVisuPressDataRecord : MatrixSensorDataRecordBase, new()
    {
      if ((null == id) || (id == ""))
      {
        return false;
      }

      if ((null == parentRecordId) || (parentRecordId == ""))
      {
        return false;
      }

      if (null == record)
      {
        return false;
      }

      try
      {
        string resource = "/customers/" + id + "/records/" + parentRecordId + "/childrecords";
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        using (var form = new System.Net.Http.MultipartFormDataContent())
        {
          using (var memoryStream = await SensorDataRecordConverter.SaveRecordToStream(record, false))
          {
            if (memoryStream == null)
            {
              return false;
            }

            using (HttpContent httpContent = new StreamContent(memoryStream))
            {
              form.Add(httpContent, "recordFile", record.RecordId + ".vprec");
              CancellationTokenSource cancelTokenSource = new CancellationTokenSource(TIMEOUT_LONGTERM_OPERATIONS);
              var response = await WebAPIDataBaseClient.PutAsync(requestUri, form, cancelTokenSource.Token);
              if (response.IsSuccessStatusCode)
              {
                return true;
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_PutCustomerChildRecordAsync<TVisuPressDataRecord>() failed!", ex);
      }

      return false;
    }



    /// <summary>
    /// Deletes one top-level record, bounded by a TIMEOUT_LONGTERM_OPERATIONS token. This method
    /// sends no separate request for the record's child records or PDF report.
    /// </summary>
    public virtual async Task<bool> Http_DeleteCustomerRecordAsync(string id,
                                                   string recordid)
    {
      if ((null == id) || (id == ""))
      {
        return false;
      }

      if ((null == recordid) || (recordid == ""))
      {
        return false;
      }

      try
      {
        string resource = "/customers/" + id + "/records/" + recordid;
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);


        CancellationTokenSource cancelTokenSource = new CancellationTokenSource(TIMEOUT_LONGTERM_OPERATIONS);
        var response = await WebAPIDataBaseClient.DeleteAsync(requestUri, cancelTokenSource.Token);

        if (response.IsSuccessStatusCode)
        {
          return true;
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_DeleteCustomerRecordAsync(" + id + ") failed!", ex);
      }

      return false;
    }



    /// <summary>
    /// All three ids must be non-empty. The DELETE names a single child, while
    /// Http_DeleteAllCustomerChildRecordsAsync targets the whole childrecords collection.
    /// </summary>
    public virtual async Task<bool> Http_DeleteCustomerChildRecordAsync(string id,
                                                   string parentRecordId,
                                                   string childRecordId)
    {
      if ((null == id) || (id == ""))
      {
        return false;
      }

      if ((null == parentRecordId) || (parentRecordId == ""))
      {
        return false;
      }

      if ((null == childRecordId) || (childRecordId == ""))
      {
        return false;
      }

      try
      {
        string resource = "/customers/" + id + "/records/" + parentRecordId + "/childrecords/" + childRecordId;
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        CancellationTokenSource cancelTokenSource = new CancellationTokenSource(TIMEOUT_LONGTERM_OPERATIONS);
        var response = await WebAPIDataBaseClient.DeleteAsync(requestUri, cancelTokenSource.Token);

        if (response.IsSuccessStatusCode)
        {
          return true;
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_DeleteCustomerChildRecordAsync(" + id + ") failed!", ex);
      }

      return false;
    }



    /// <summary>
    /// Sends DELETE to the childrecords collection itself, so one request covers every child of
    /// parentRecordId rather than one named child.
    /// </summary>
    public virtual async Task<bool> Http_DeleteAllCustomerChildRecordsAsync(string id,
                                               string parentRecordId)
    {
      if ((null == id) || (id == ""))
      {
        return false;
      }

      if ((null == parentRecordId) || (parentRecordId == ""))
      {
        return false;
      }

      try
      {
        string resource = "/customers/" + id + "/records/" + parentRecordId + "/childrecords";
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        CancellationTokenSource cancelTokenSource = new CancellationTokenSource(TIMEOUT_LONGTERM_OPERATIONS);
        var response = await WebAPIDataBaseClient.DeleteAsync(requestUri, cancelTokenSource.Token);

        if (response.IsSuccessStatusCode)
        {
          return true;
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_DeleteAllCustomerChildRecordsAsync(" + id + ") failed!", ex);
      }

      return false;
    }

    /// <summary>
    /// Uploads the bytes unchanged as the multipart field "reportFile" with file name
    /// "{recordid}.pdf"; the content is not checked to be a PDF. An empty array passes the null
    /// check and is sent as an empty part.
    /// </summary>
    public virtual async Task<Boolean> Http_PutCustomerRecordPdfReportAsync(string id,
                                                      string recordid,
                                                      byte[] reportFileAsByteArray)
    {
      if ((null == id) || (id == ""))
      {
        return false;
      }

      if ((null == recordid) || (recordid == ""))
      {
        return false;
      }

      if (null == reportFileAsByteArray)
      {
        return false;
      }

      try
      {
        string resource = "/customers/" + id + "/records/" + recordid + "/pdfreport";
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        using (var form = new MultipartFormDataContent())
        {
          // The MemoryStream wraps the caller's array at position 0, so StreamContent sends the
          // whole array.
          using (var memoryStream = new MemoryStream(reportFileAsByteArray))
          {
            if (null == memoryStream)
            {
              return false;
            }

            using (HttpContent httpContent = new StreamContent(memoryStream))
            {
              form.Add(httpContent, "reportFile", recordid + ".pdf");

              var response = await WebAPIDataBaseClient.PutAsync(requestUri, form);
              if (response.IsSuccessStatusCode)
              {
                return true;
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_PutCustomerRecordPdfReportAsync() failed!", ex);
      }

      return false;
    }


    /// <summary>
    /// Same upload as Http_PutCustomerRecordPdfReportAsync, but the part is named after the child,
    /// e.g. childRecordId "c7" gives "c7.pdf".
    /// </summary>
    public virtual async Task<Boolean> Http_PutCustomerChildRecordPdfReportAsync(string id,
                                                     string parentRecordId,
                                                     string childRecordId,
                                                     byte[] reportFileAsByteArray)
    {
      if ((null == id) || (id == ""))
      {
        return false;
      }

      if ((null == parentRecordId) || (parentRecordId == ""))
      {
        return false;
      }

      if ((null == childRecordId) || (childRecordId == ""))
      {
        return false;
      }

      if (null == reportFileAsByteArray)
      {
        return false;
      }

      try
      {
        string resource = "/customers/" + id + "/records/" + parentRecordId + "/childrecords/" + childRecordId + "/pdfreport";
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        using (var form = new MultipartFormDataContent())
        {
          using (var memoryStream = new MemoryStream(reportFileAsByteArray))
          {
            if (null == memoryStream)
            {
              return false;
            }

            using (HttpContent httpContent = new StreamContent(memoryStream))
            {
              form.Add(httpContent, "reportFile", childRecordId + ".pdf");

              var response = await WebAPIDataBaseClient.PutAsync(requestUri, form);
              if (response.IsSuccessStatusCode)
              {
                return true;
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_PutCustomerChildRecordPdfReportAsync() failed!", ex);
      }

      return false;
    }


    /// <summary>
    /// Returns the report bytes on 200. It returns null on 404, where resultReportByteArray is
    /// still null, and also on any other status and on exceptions. Unlike the record getters, a
    /// missing report therefore looks the same as a failure.
    /// </summary>
    public virtual async Task<byte[]> Http_GetCustomerRecordPdfReportAsync(string id,
                                                       string recordid)
    {
      if ((null == id) || (id == ""))
      {
        return null;
      }

      if ((null == recordid) || (recordid == ""))
      {
        return null;
      }

      try
      {
        byte[] resultReportByteArray = null;

        string resource = "/customers/" + id + "/records/" + recordid + "/pdfreport";
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);


        var response = await WebAPIDataBaseClient.GetAsync(requestUri);

        var statusCode = response.StatusCode;
        if (statusCode == HttpStatusCode.OK)
        {
          using (var fileStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
          {
            using (MemoryStream memoryStream = new System.IO.MemoryStream())
            {
              await fileStream.CopyToAsync(memoryStream);
              memoryStream.Position = 0;
              // ToArray copies the buffered bytes into a new array sized to the stream length; for
              // example, a 2048-byte report gives a 2048-element array.
              resultReportByteArray = memoryStream.ToArray();
            }
          }
          return resultReportByteArray;
        }
        else if (statusCode == HttpStatusCode.NotFound)
        {
          return resultReportByteArray;
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_GetCustomerRecordPdfReportAsync() failed!", ex);
      }
      return null;
    }


    /// <summary>
    /// Same result rules as Http_GetCustomerRecordPdfReportAsync: bytes on 200, null otherwise. The
    /// path is ".../childrecords/{childRecordId}/pdfreport".
    /// </summary>
    public virtual async Task<byte[]> Http_GetCustomerChildRecordPdfReportAsync(string id,
                                                          string parentRecordId,
                                                          string childRecordId)
    {
      if ((null == id) || (id == ""))
      {
        return null;
      }

      if ((null == parentRecordId) || (parentRecordId == ""))
      {
        return null;
      }

      if ((null == childRecordId) || (childRecordId == ""))
      {
        return null;
      }

      try
      {
        byte[] resultReportByteArray = null;

        string resource = "/customers/" + id + "/records/" + parentRecordId + "/childrecords/" + childRecordId + "/pdfreport";
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);


        var response = await WebAPIDataBaseClient.GetAsync(requestUri);

        var statusCode = response.StatusCode;
        if (statusCode == HttpStatusCode.OK)
        {
          using (var fileStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
          {
            using (MemoryStream memoryStream = new System.IO.MemoryStream())
            {
              await fileStream.CopyToAsync(memoryStream);
              memoryStream.Position = 0;
              resultReportByteArray = memoryStream.ToArray();
            }
          }
          return resultReportByteArray;
        }
        else if (statusCode == HttpStatusCode.NotFound)
        {
          return resultReportByteArray;
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_GetCustomerChildRecordPdfReportAsync() failed!", ex);
      }
      return null;
    }



    /// <summary>
    /// Deletes the parent record's report only. The record stays, and the call returns true for any
    /// 2xx status.
    /// </summary>
    public virtual async Task<Boolean> Http_DeleteCustomerRecordPdfReportAsync(string id,
                                                      string recordid)
    {
      if ((null == id) || (id == ""))
      {
        return false;
      }

      if ((null == recordid) || (recordid == ""))
      {
        return false;
      }

      try
      {
        string resource = "/customers/" + id + "/records/" + recordid + "/pdfreport";
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        var response = await WebAPIDataBaseClient.DeleteAsync(requestUri);

        if (response.IsSuccessStatusCode)
        {
          return true;
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_DeleteCustomerRecordPdfReportAsync(" + id + ") failed!", ex);
      }

      return false;
    }


    /// <summary>
    /// All three ids must be non-empty. Only the child's report is deleted, through the data client
    /// without a per-call token.
    /// </summary>
    public virtual async Task<Boolean> Http_DeleteCustomerChildRecordPdfReportAsync(string id,
                                                               string parentRecordId,
                                                               string childRecordId)
    {
      if ((null == id) || (id == ""))
      {
        return false;
      }

      if ((null == parentRecordId) || (parentRecordId == ""))
      {
        return false;
      }

      if ((null == childRecordId) || (childRecordId == ""))
      {
        return false;
      }

      try
      {
        string resource = "/customers/" + id + "/records/" + parentRecordId + "/childrecords/" + childRecordId + "/pdfreport";
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        var response = await WebAPIDataBaseClient.DeleteAsync(requestUri);

        if (response.IsSuccessStatusCode)
        {
          return true;
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_DeleteCustomerChildRecordPdfReportAsync(" + id + ") failed!", ex);
      }

      return false;
    }


    #endregion


    #region IFunctionsClient Member


    /// <summary>
    /// Backing field for WebAPIFunctionsClient. It is assigned in the constructor, and
    /// SubscribeFunctionsAPI and UnsubscribeFunctionsAPI check it for null before use.
    /// </summary>
    private HttpClient m_WebAPIFunctionsClient;


    /// <summary>
    /// Raised on the application dispatcher once for each function call read from the subscription
    /// stream.
    /// </summary>
    public event NotifyNewFunctionCall OnNewFunctionCall;
    /// <summary>
    /// True while at least one handler is attached. The dispatcher callback checks it again, so a
    /// handler removed between reading a line and dispatching it is not called.
    /// </summary>
    public virtual Boolean IsNotifyListeningOnNewFunctionCallSubscribed
    {
      get { return (OnNewFunctionCall != null); }
    }

    /// <summary>
    /// Opens a long-lived GET on "/functions/{guid}/subscribe" and reads the body as one JSON
    /// FunctionCallInfo per line until the server ends the stream. The method awaits the whole
    /// reading loop, so its task completes only when the stream closes or fails. Errors inside the
    /// loop are caught there, so it still returns true. It returns false for a null client, an
    /// empty Guid, or an exception escaping Task.Run.
    /// </summary>
    public virtual async Task<Boolean> SubscribeFunctionsAPI(Guid applicationInstanceID)
    {
      Boolean bRes = false;

      if (null == WebAPIFunctionsClient) return false;

      if (Guid.Empty == applicationInstanceID)
      {
        return false;
      }

      try
      {
        await Task.Run( async () => 
        {
          try
          {
            if (null == WebAPIFunctionsClient) return;

            // At first try to unsubscribe.
            // Otherwise the first received function call is often not party recognized by the subscriber!
            await UnsubscribeFunctionsAPI(applicationInstanceID);

            string resource = string.Format("/functions/{0}/subscribe", 
              applicationInstanceID.ToString().ToLower());
            string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);
            
            var httpTimeout = System.Threading.Timeout.InfiniteTimeSpan;
            // ResponseHeadersRead makes GetAsync return as soon as the headers arrive. Otherwise
            // it would try to buffer an open-ended body that never finishes.
            var completionOption = HttpCompletionOption.ResponseHeadersRead;

            var cts = new CancellationTokenSource();
            cts.CancelAfter(httpTimeout);

            var response = await WebAPIFunctionsClient
              .GetAsync(requestUri, completionOption, cts.Token);

            // The status code is not checked here. An error response body is read the same way,
            // and its lines are dropped when they do not deserialize.
            using (var body = await response.Content.ReadAsStreamAsync())
            {
              // An infinite read timeout keeps a quiet period between function calls from ending
              // the read.
              body.ReadTimeout = System.Threading.Timeout.Infinite;
              using (var streamReader = new StreamReader(body))
              {
                // EndOfStream can block until more data or the end arrives, so the loop ends only
                // when the server closes the connection or reading throws.
                while (!streamReader.EndOfStream)
                {
                  var jsonBodyLine = await streamReader.ReadLineAsync();
                  FunctionCallInfo functionCall = null;
                  try
                  {
                    // A line that is empty or not valid JSON either yields null or throws, and the
                    // exception is caught and ignored. In both cases the line is skipped and
                    // reading continues.
                    functionCall = 
                      JsonConvert.DeserializeObject<FunctionCallInfo>(jsonBodyLine);
                  }
                  catch (Exception ex)
                  {}

                  if (functionCall != null)
                  {
                    // Handlers run on the application dispatcher at Normal priority. The async
                    // lambda binds to the Func<Task> overload, so the loop waits only until the
                    // lambda reaches its first incomplete await, not until a handler has finished
                    // its work.
                    await CurrentAppDispatcher.InvokeAsync( async () =>
                    {
                      if (IsNotifyListeningOnNewFunctionCallSubscribed)
                      {
                        // When several handlers are attached, Invoke on the multicast delegate
                        // returns only the last handler's Task, so only that one is awaited.
                        await OnNewFunctionCall?.Invoke(this, functionCall);
                      }
                    },
                    DispatcherPriority.Normal);
                  }
                }
              }
            }
          }
          catch (Exception ex)
          {
          }
        });

        // Reached only after the stream reading has finished, because the await above waits for
        // the whole inner task.
        bRes = true;
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "SubscribeFunctionsAPI() failed!", ex);
      }
      return bRes;
    }


    /// <summary>
    /// Sends GET to "/functions/{guid}/unsubscribe" on the functions client and returns whether the
    /// status was 2xx. That client has no timeout, so the call waits as long as the server takes to
    /// answer. SubscribeFunctionsAPI calls it before each new subscription.
    /// </summary>
    public virtual async Task<Boolean> UnsubscribeFunctionsAPI(Guid applicationInstanceID)
    {
      if(null == WebAPIFunctionsClient) return false;

      if (Guid.Empty == applicationInstanceID)
      {
        return false;
      }

      Boolean bRes = false;

      try
      {
        if (null == WebAPIFunctionsClient) return false;

        string resource = string.Format("/functions/{0}/unsubscribe", 
          applicationInstanceID.ToString().ToLower());
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        var response = await WebAPIFunctionsClient.GetAsync(requestUri);

        bRes = response.IsSuccessStatusCode;
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "UnsubscribeFunctionsAPI() failed!", ex);
      }

      return bRes;
    }


    /// <summary>
    /// Sends DELETE to "/functions/dbcleanup" through the data client, not the functions client, so
    /// the 30-minute timeout bounds it.
    /// </summary>
    public virtual async Task<Boolean> Http_CleanUpDatabaseAsync()
    {
      try
      {
        string resource = string.Format("/functions/dbcleanup");
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        var response = await WebAPIDataBaseClient.DeleteAsync(requestUri);

        if (response.IsSuccessStatusCode)
        {
          return true;
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_CleanUpDatabaseAsync() failed!", ex);
      }
      return false;
    }


    public virtual async Task<long> Http_GetDatabaseCleanUpSettingAsync()
    {
      // -1 marks failure. It remains when the status is not 2xx or an exception is caught, so a
      // setting of -1 reported by the server cannot be told apart from an error.
      long result = -1;
      
      try
      {
        string resource = string.Format("/functions/dbcleanup_setting");
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        var response = await WebAPIDataBaseClient.GetAsync(requestUri);
        if (response.IsSuccessStatusCode)
        {
          result = await response.Content.ReadAsAsync<long>();
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_GetDatabaseCleanUpSettingAsync() failed!", ex);
      }
      return result;
    }

    /// <summary>
    /// Despite being a server function, this uses GET on "/functions/shutdown_for_service" through
    /// the data client. True only means the server answered with a 2xx status.
    /// </summary>
    public virtual async Task<Boolean> Http_GetShutDownWebAPIServerAsync()
    {
      try
      {
        string resource = string.Format("/functions/shutdown_for_service");
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        var response = await WebAPIDataBaseClient.GetAsync(requestUri);

        if (response.IsSuccessStatusCode)
        {
          return true;
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_GetDatabaseCleanUpSettingAsync() failed!", ex);
      }
      return false;
    }


    /// <summary>
    /// Sends DELETE to "/functions/dbdelete" and returns true for any 2xx status. There is no
    /// confirmation step or argument at this level.
    /// </summary>
    public virtual async Task<Boolean> Http_DeleteDatabaseAsync()
    {
      try
      {
        string resource = string.Format("/functions/dbdelete");
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        var response = await WebAPIDataBaseClient.DeleteAsync(requestUri);

        if (response.IsSuccessStatusCode)
        {
          return true;
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_DeleteDatabaseAsync() failed!", ex);
      }
      return false;
    }


    #endregion


    #region ILoginClient Member

    /// <summary>
    /// Posts the user model as JSON to "/auth/login" and returns the whole response body, unparsed,
    /// as the token string. It returns null on a non-2xx status or an exception. A null user
    /// serializes to the JSON text "null" and is still sent. When the constructor calls this,
    /// neither client has an Authorization header yet.
    /// </summary>
    public async Task<string> Http_PostLoginForJwtAsync(UserModel user)
    {
      string jwtLoginResult = null;
      try
      {
        string resource = "/auth/login";
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);
        string jsonUser = JsonConvert.SerializeObject(user);
        if (null == jsonUser)
        {
          await Logger.LogErrorAsync(
              string.Format("Http_PostLoginForJwtAsync({0}) failed! " +
                  "Could not serialize usermodel object.", user.AccountId));
        }

        HttpContent httpContent = new StringContent(jsonUser, System.Text.Encoding.UTF8);
        if (null == httpContent)
        {
          await Logger.LogErrorAsync(
              string.Format("Http_PostLoginForJwtAsync({0}) failed! " +
                  "Could not create HttpContent.", user.AccountId));
        }

        httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

        // Login always goes through the data client. The constructor then copies the resulting
        // token onto both clients.
        var response = await WebAPIDataBaseClient.PostAsync(requestUri, httpContent);

        if (response.IsSuccessStatusCode)
        {
          jwtLoginResult = await response.Content.ReadAsStringAsync();
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_PostLoginForJwtAsync() failed!", ex);
      }
      return jwtLoginResult;
    }

    #endregion


    #region IUserDataClient Member

    /// <summary>
    /// Reads all accounts from "/auth/userlist". A null body yields null rather than an empty list,
    /// the same as the customer list.
    /// </summary>
    public virtual async Task<List<UserModel>> Http_GetUserDataListAsync()
    {
      List<UserModel> resultUserList = null;
      try
      {
        string resource = "/auth/userlist";
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        var response = await WebAPIDataBaseClient.GetAsync(requestUri);
        if (response.IsSuccessStatusCode)
        {
          resultUserList = (await response.Content.ReadAsAsync<IEnumerable<UserModel>>())?.ToList();
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_GetUserDataListAsync() failed!", ex);
      }

      return resultUserList;
    }

    /// <summary>
    /// POSTs the new account as JSON to "/auth/adduser" and returns true for a 2xx status. A null
    /// argument returns false without a request.
    /// </summary>
    public virtual async Task<Boolean> Http_PostUserDataAsync(UserModel newUserData)
    {
      if (null == newUserData)
      {
        return false;
      }

      try
      {
        string resource = "/auth/adduser";
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);
        string jsonNewUserData = JsonConvert.SerializeObject(newUserData);
        if (null == jsonNewUserData)
        {
          await Logger.LogErrorAsync(
              string.Format("Http_PostUserDataAsync({0}) failed! " +
                  "Could not serialize userdata object.", newUserData.AccountId));
        }

        HttpContent httpContent = new StringContent(jsonNewUserData, System.Text.Encoding.UTF8);
        if (null == httpContent)
        {
          await Logger.LogErrorAsync(
              string.Format("Http_PostUserDataAsync({0}) failed! " +
                  "Could not create HttpContent.", newUserData.AccountId));
        }

        httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

        var response = await WebAPIDataBaseClient.PostAsync(requestUri, httpContent);

        if (response.IsSuccessStatusCode)
        {
          return true;
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_PostUserDataAsync() failed!", ex);
      }
      return false;
    }


    /// <summary>
    /// PUTs the account as JSON to "/auth/updateuser". The account to change is identified only by
    /// the JSON body, since the URI carries no id.
    /// </summary>
    public virtual async Task<Boolean> Http_PutUserDataAsync(UserModel userDataToUpdate)
    {
      if (null == userDataToUpdate)
      {
        return false;
      }

      try
      {
        string resource = "/auth/updateuser";
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);
        string jsonUserDataToUpdate = JsonConvert.SerializeObject(userDataToUpdate);
        if (null == jsonUserDataToUpdate)
        {
          await Logger.LogErrorAsync(
              string.Format("Http_PutUserDataAsync({0}) failed! " +
                  "Could not serialize userdata object.", userDataToUpdate.AccountId));
        }

        HttpContent httpContent = new StringContent(jsonUserDataToUpdate, System.Text.Encoding.UTF8);
        if (null == httpContent)
        {
          await Logger.LogErrorAsync(
              string.Format("Http_PostUserDataAsync({0}) failed! " +
                  "Could not create HttpContent.", userDataToUpdate.AccountId));
        }

        httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

        var response = await WebAPIDataBaseClient.PutAsync(requestUri, httpContent);

        if (response.IsSuccessStatusCode)
        {
          return true;
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_PutCustomerRecordAsync<TVisuPressDataRecord>() failed!", ex);
      }

      return false;
    }


    /// <summary>
    /// The accountId is appended unescaped to "/auth/userdata/". A null or empty id returns null
    /// before any request.
    /// </summary>
    public virtual async Task<UserModel> Http_GetUserDataAsync(string accountId)
    {
      if ((null == accountId) || (accountId == ""))
      {
        return null;
      }

      UserModel resultUser = null;
      try
      {
        string resource = "/auth/userdata/" + accountId;
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        var response = await WebAPIDataBaseClient.GetAsync(requestUri);
        if (response.IsSuccessStatusCode)
        {
          resultUser = await response.Content.ReadAsAsync<UserModel>();
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_GetUserDataAsync() failed!", ex);
      }
      return resultUser;
    }
    


    /// <summary>
    /// DELETE on "/auth/deleteuserdata/{accountId}". A null or empty id returns false, and a 2xx
    /// status returns true.
    /// </summary>
    public virtual async Task<Boolean> Http_DeleteUserDataAsync(string accountId)
    {
      if ((null == accountId) || (accountId == ""))
      {
        return false;
      }
      try
      {
        string resource = "/auth/deleteuserdata/" + accountId;
        string requestUri = string.Format("{0}{1}", WebAPIPrefix, resource);

        var response = await WebAPIDataBaseClient.DeleteAsync(requestUri);

        if (response.IsSuccessStatusCode)
        {
          return true;
        }
      }
      catch (Exception ex)
      {
        await Logger.LogExceptionAsync(
          "Http_DeleteUserDataAsync(" + accountId + ") failed!", ex);
      }
      return false;
    }


    #endregion

    /// <summary>
    /// Plain virtual property over m_ApiPrefix. Each method reads it when it builds its URI, so
    /// changing it after construction redirects every later request, including a new subscription.
    /// </summary>
    public virtual string WebAPIPrefix
    {
      get
      {
        return m_ApiPrefix;
      }

      set
      {
        m_ApiPrefix = value;
      }
    }

    /// <summary>
    /// Sends HEAD to the base address combined with the prefix and returns true for a 2xx status.
    /// Uri resolution applies. A prefix starting with "/" replaces the path of the base address. A
    /// prefix without it is appended after the last "/" of the base path. Unlike the other methods,
    /// this one logs through the synchronous Logger.LogException.
    /// </summary>
    public virtual async Task<Boolean> CheckWebAPIServerConnection()
    {
      try
      {
        Uri apiEndpoint = new Uri(WebAPIDataBaseClient.BaseAddress, $"{WebAPIPrefix}");
        var result = await WebAPIDataBaseClient.SendAsync(new HttpRequestMessage(HttpMethod.Head, apiEndpoint));
        return result.IsSuccessStatusCode;
      }
      catch (Exception ex)
      {
        Logger.LogException(
          "CheckWebAPIServerConnection() failed!", ex);
      }
      return false;
    }

    /// <summary>
    /// Virtual accessor for the request/response client. Every data, login, user and maintenance
    /// call reads it, so a subclass can substitute its own HttpClient.
    /// </summary>
    protected virtual HttpClient WebAPIDataBaseClient
    {
      get
      {
        return m_WebAPIDataBaseClient;
      }

      set
      {
        m_WebAPIDataBaseClient = value;
      }
    }

    /// <summary>
    /// Virtual accessor for the streaming client. Only SubscribeFunctionsAPI and
    /// UnsubscribeFunctionsAPI use it, and both return false when it is null.
    /// </summary>
    protected virtual HttpClient WebAPIFunctionsClient
    {
      get
      {
        return m_WebAPIFunctionsClient;
      }

      set
      {
        m_WebAPIFunctionsClient = value;
      }
    }

    /// <summary>
    /// Reads Application.Current on each access, so a running WPF Application is needed. Without
    /// one, dispatching inside SubscribeFunctionsAPI throws, and the inner catch ends the stream
    /// loop.
    /// </summary>
    protected virtual Dispatcher CurrentAppDispatcher
    {
      get
      {
        return Application.Current.Dispatcher;
      }
    }


        /// <summary>
        /// Builds a new Version object from a fixed string on each read. Unlike the other
        /// properties, it is not virtual.
        /// </summary>
        public Version APIVersion
        {
            get { return new Version("1.0.4"); }
        }
    }
}
