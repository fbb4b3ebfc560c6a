/*
 * Turns a posted JSON object into a print job GUID and a list of (event time, status code) pairs
 * sorted by time. The constructor parses immediately and sets IsValid. UpdateDatabase writes only
 * when IsValid is true. It opens one SQL connection, clears the job's stored status history
 * through one stored procedure, then calls a second procedure once per status in ascending time
 * order. Parse and database failures are logged and reported through IsValid or the return value
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Data.Entity.Infrastructure;
using Seagull.Web.BarTender.Database;

namespace Seagull.Web.BarTender
{
  /// <summary>
  /// Wrapper class to help deserialize print job status data.
  /// The json string is expected via a POST request.
  /// </summary>
  public class UpdatePrintJobStatusRequest
  {
    /// <summary>
    /// Item1 is the event time and Item2 is the status code, kept sorted by Item1 once parsing
    /// finishes.
    /// </summary>
    public List<Tuple<long, string>> PrintJobStatuses { get; set; }
    public Guid PrintJobGuid { get; set; }

    /// <summary>
    /// Set only by the parse. A false value stops UpdateDatabase before it opens any connection.
    /// </summary>
    public bool IsValid { get; private set; }

    public UpdatePrintJobStatusRequest(string jsonData)
    {
      PrintJobStatuses = new List<Tuple<long, string>>();
      PrintJobGuid = Guid.Empty;
      IsValid = false;

      InitializeFromJson(jsonData);
    }

    public bool UpdateDatabase()
    {
      bool success = false;
      if (!this.IsValid) 
      {
        return success;
      }

      try
      {
        using(SqlConnection connection = new SqlConnection(BarTenderSystemDatabaseContext.GetConnectionString()))
        {
          connection.Open();

          // Clear the PrintJobStatus table of history for this print job 
          using (SqlCommand clearCommand = new SqlCommand("SpClearPrintJobStatusHistory", connection)) 
          {                      
            clearCommand.CommandType = CommandType.StoredProcedure;
            // The history is cleared first, so after a successful call the table holds exactly the
            // statuses in this request.
            clearCommand.Parameters.Add(new SqlParameter("@PrintJobGUID", this.PrintJobGuid));
            clearCommand.ExecuteNonQuery();
          }

          using (SqlCommand updateCommand = new SqlCommand("SpSetCurrentJobStatus", connection))
          {
            updateCommand.CommandType = CommandType.StoredProcedure;
            foreach(var jobStatus in this.PrintJobStatuses)
            {
              // The same command object is reused for every status, so parameters from the
              // previous row must be removed before adding new ones.
              updateCommand.Parameters.Clear();
              updateCommand.Parameters.Add(new SqlParameter("@PrintJobGUID", this.PrintJobGuid));
              updateCommand.Parameters.Add(new SqlParameter("@EventTime", jobStatus.Item1));
              updateCommand.Parameters.Add(new SqlParameter("@JobStatusCode", jobStatus.Item2));
              updateCommand.ExecuteNonQuery();
            }
          }

          success = true;
        }
      }
      catch (Exception ex)
      {
        // Any SQL or connection failure ends up here, is logged with the job GUID, and returns
        // false to the caller.
        Log.Exception(ex, "Failed to update print job status for job {0}", new object[]{this.PrintJobGuid});
        success = false;
      }

      return success;
  }

    private void InitializeFromJson(string jsonData)
    {
      // Starts valid. Each failure path below sets it back to false.
      IsValid = true;

      if (String.IsNullOrEmpty(jsonData)) 
      {
        IsValid = false;
        return;
      }

      try
      {
        JavaScriptSerializer serializer = new JavaScriptSerializer();
        // The cast yields null when the top-level JSON value is not an object, for example an
        // array or a plain string.
        Dictionary<string, object> deserializedCollection = serializer.DeserializeObject(jsonData) as Dictionary<string, object>;
        if (deserializedCollection == null)
        {
          Log.Error("Failed to initialize print job status from data", new object[]{jsonData});
          this.IsValid = false;
          return;
        }

        foreach(var item in deserializedCollection)
        {
          // Keys are matched case-insensitively, so "PrintJobGuid" and "printjobguid" are treated
          // the same.
          switch (item.Key.ToLowerInvariant())
          {
            case "printjobguid":
              Guid jobGuid;
              // A value that is not a string throws InvalidCastException, which the outer catch
              // turns into IsValid = false. An unparseable string leaves PrintJobGuid unchanged.
              if (Guid.TryParse((string)item.Value, out jobGuid))
              {
                this.PrintJobGuid = jobGuid;
              }
              break;
            case "printjobstatuses":
              var jobStatuses = item.Value as object[];
              if (jobStatuses == null) 
              {
                // This continue applies to the outer foreach, so a statuses value that is not an
                // array is skipped without affecting IsValid.
                continue;
              }

              foreach(var status in jobStatuses)
              {
                // A null element passes this cast and is then logged by the else branch below. A
                // non-object element throws and fails the whole parse.
                var dictionary = (Dictionary<string, object>)status;

                if (dictionary != null && dictionary.ContainsKey("JobStatus") && dictionary.ContainsKey("EventTime"))
                {
                  // Convert.ToInt64 accepts whatever numeric type the serializer produced. The
                  // JobStatus value must be a string, or the cast throws.
                  var tuple = Tuple.Create(Convert.ToInt64(dictionary["EventTime"]), (string)dictionary["JobStatus"]);
                  PrintJobStatuses.Add(tuple);                  
                }
                else
                {
                  // An entry missing either field is logged and dropped, but the request still
                  // stays valid.
                  Log.Error("Unable to update print job status. Does not contain the correct job status fields.");
                }
              }
              break;
            default:
              Log.Error(string.Format("Unrecognized print job status field {0}", item.Key));
              // An unknown key marks the request invalid, but the loop still parses the remaining
              // keys.
              this.IsValid = false;
              break;
          }
        }

        // sort the print job statuses by event time
        PrintJobStatuses.Sort( (a, b) => { return (a.Item1).CompareTo(b.Item1); });
      }
      catch (Exception ex)
      {
        Log.Exception(ex, "Failed to initialize print job status from data", new object[]{jsonData});
        IsValid = false;
      }
    }
  }
}
