/*
 * Reads and deletes logging message rows, opening a new LoggingDbContext for each call and
 * disposing it afterwards. GetMessages filters by an inclusive tick range and by the instance ID
 * given to the constructor. RemoveOldRecords chooses one of three raw delete statements, depending
 * on which filters are supplied, and ClearMessages runs it with the current time as the cutoff.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seagull.Services.Integration.Server.Logging.Data
{
	//This class encapsulates accessing the database table for Logging messages
	public class MessagesTable
	{

		/// <summary>
		/// With the parameterless constructor this stays empty, so GetMessages matches only rows
		/// whose InstanceID is Guid.Empty.
		/// </summary>
		Guid _instanceID = Guid.Empty;

		public MessagesTable()
		{

		}

		public MessagesTable(Guid instanceID)
		{
			_instanceID = instanceID;
		}

		//Get all message entities for the given time interval 
		public List<MessageEntity> GetMessages(DateTime startTime,
												DateTime endTime)
		{
			List<Dictionary<string, string>> messages = new List<Dictionary<string, string>>();
			using (LoggingDbContext dbContext = new LoggingDbContext())
			{
				// Both ends are inclusive and are compared as raw ticks.
				return (from x in dbContext.Messages
				        where
					        x.MessageTimestampTicks >= startTime.Ticks && x.MessageTimestampTicks <= endTime.Ticks && x.InstanceID == _instanceID
				        select x).ToList();
			}
		}

		public void RemoveOldRecords(DateTime olderThan, Guid integrationGUID, string serviceSourceInstanceName)
		{
			using (LoggingDbContext dbContext = new LoggingDbContext())
			{
				// A GUID takes precedence, and the instance name still applies: a null name
				// becomes an empty string, matching only rows with an empty ServiceInstanceName.
				if (integrationGUID != Guid.Empty)
				{
					var query = "Delete From IntegrationMessages Where MessageTimestampTicks <= {0} AND IntegrationGUID = {1} AND ServiceInstanceName = {2}";
					dbContext.Database.ExecuteSqlCommand(query, olderThan.Ticks, integrationGUID.ToString(), serviceSourceInstanceName ?? string.Empty);
				}
				else if (!string.IsNullOrWhiteSpace(serviceSourceInstanceName))
				{
					var query = "Delete From IntegrationMessages Where MessageTimestampTicks <= {0} AND ServiceInstanceName = {1}";
					dbContext.Database.ExecuteSqlCommand(query, olderThan.Ticks, serviceSourceInstanceName);
				}
				else
				{ 
					// With no filters, every row at or before the cutoff is deleted, across all
					// integrations.
					dbContext.Database.ExecuteSqlCommand("Delete From IntegrationMessages Where MessageTimestampTicks <= {0}", olderThan.Ticks);
				}

				dbContext.SaveChanges();
			}
		}

		public void ClearMessages(Guid integrationGUID, string serviceSourceInstanceName)
		{
			// Rows timestamped later than the local current time survive.
			RemoveOldRecords(DateTime.Now, integrationGUID, serviceSourceInstanceName);
		}
	}
}
