/*
 * Caches printer records so that a printer's id can be found from its name, model, host and port.
 * PrinterCache has a single instance built with the load-all method. CopyItem turns each
 * PrintersEntity it is given into a PrinterInfo. FindId builds a PrinterInfo key and a
 * PrintersEntity from the same values and passes the key's MatchAll to the base Find as the match
 * test. Comment and computer id are carried along but take no part in matching.
 */
using System;
using Seagull.BtSystem.DataAccess;

namespace Seagull.BtSystem.Server
{
    /// <summary>
    /// Private class for the printer cache.
    /// </summary>
    internal class PrinterInfo
    {
        /// <summary>
        /// int.MinValue marks an id not yet assigned; the six-argument constructor leaves it that
        /// way and CopyItem sets it afterwards.
        /// </summary>
        private int m_printerID = int.MinValue;
        /// <summary>
        /// Printer ID.
        /// </summary>
        /// <value>
        /// (type: int)
        /// The printer ID value from the PRNT_PRINTERS table.
        /// </value>
        public int PrinterID { get { return m_printerID; } set { m_printerID = value; } }
        private string m_name = string.Empty;
        public string Name { get { return m_name; } set { m_name = value; } }
        private string m_model = string.Empty;
        public string Model { get { return m_model; } set { m_model = value; } }
        private string m_host = string.Empty;
        public string Host { get { return m_host; } set { m_host = value; } }
        private string m_port = string.Empty;
        public string Port { get { return m_port; } set { m_port = value; } }
        private string m_comment = string.Empty;
        public string Comment { get { return m_comment; } set { m_comment = value; } }
        private int m_computerId = int.MinValue;
        public int ComputerId { get { return m_computerId; } set { m_computerId = value; } }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public PrinterInfo( ) { }

        /// <summary>
        /// Constructor
        /// </summary>
        public PrinterInfo(string name, string model, string host, string port, string comment, int computerId)
        {
            m_name = name;
            m_model = model;
            m_host = host;
            m_port = port;
            m_comment = comment;
            m_computerId = computerId;
        }

        // Match on host, port, model and name
        public bool MatchAll( PrinterInfo info )
        {
            // Comparison uses string.Equals, so matching is ordinal and case-sensitive; Comment
            // and ComputerId are ignored, so two printers that differ only in those still match.
            if ( m_host.Equals(info.m_host) && m_port.Equals(info.m_port) && m_model.Equals(info.m_model) && m_name.Equals(info.m_name) )
                return true;
            return false;
        }
    }


    /// <summary>
    /// Singleton to provide a cache for Printer lookups
    /// </summary>
    internal class PrinterCache : EntitySourcedCache<PrinterInfo>
    {
        /// <summary>
        /// Static private member returning the singleton instance.
        /// </summary>
        private static readonly PrinterCache m_Instance;

        /// <summary>
        /// Static property returning the singleton instance.
        /// </summary>
        public static PrinterCache Instance
        {
            get { return m_Instance; }
        }

        /// <summary>
        /// Static constructor, avoids problems with initialization order.
        /// </summary>
        static PrinterCache()
        {
            // The single instance is created once here, with LoadAllCacheData.
            m_Instance = new PrinterCache(ECacheLoadMethod.LoadAllCacheData);
        }
        
        /// <summary>
        /// Private constructor
        /// </summary>
        private PrinterCache(ECacheLoadMethod loadMethod)
            : base(loadMethod)
        {
        }

        protected override PrinterInfo CopyItem(IDataEntity iEntity)
        {
            // Entities that are not PrintersEntity yield null instead of throwing.
            PrintersEntity printObject = (iEntity as PrintersEntity);
            if (printObject == null)
                return null;

            PrinterInfo pInfo = new PrinterInfo(printObject.Name, printObject.Model, printObject.Host, printObject.Port,printObject.Comment ,printObject.ComputerId);
            // The id is set separately because the constructor does not take it.
            pInfo.PrinterID = printObject.PrinterID;
            return pInfo;
        }
        
        public int FindId( string name, string model, string host, string port, string comment, int computerId, EntityConnection connection )
        {
            PrinterInfo key = new PrinterInfo(name, model, host, port, comment, computerId);
            // The entity carries the same field values, including comment and computer id, and is
            // passed to the base Find with no table lock.
            PrintersEntity pe = EntityFactory.CreateEntity<PrintersEntity>(connection);
            pe.Name = name ;
            pe.Model = model ;
            pe.Host = host ;
            pe.Port = port ;
            pe.Comment = comment ;
            pe.ComputerId = computerId ;

            PrinterInfo searchedItem = base.Find<PrintersEntity>(key.MatchAll, pe, ETableLockType.None );

            if (searchedItem != null)
                return searchedItem.PrinterID;

            // int.MinValue, the same marker as an unassigned PrinterID, signals that no printer
            // matched.
            return int.MinValue;
        }
    }
}
