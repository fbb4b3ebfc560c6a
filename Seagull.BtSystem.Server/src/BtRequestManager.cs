using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

using Seagull.BtSystem;
using Seagull.BtSystem.Diagnostics;
using Seagull.BtSystem.Support;
namespace Seagull.BtSystem.Server
{
    /// <summary>
    /// Class manages all BartTender requests.
    /// </summary>
    public class BtRequestManager
    {
        #region Members

        /// <summary>
        /// Thread-safe singleton instance of the request manager.
        /// </summary>
        public static BtRequestManager Instance
        {
            get
            {
                // Creation is lazy and happens under m_instanceLock, so concurrent callers share
                // one instance. Stop takes the same lock, so it cannot run while the instance is
                // being created.
                Monitor.Enter(m_instanceLock);
                try
                {
                    if (m_instance == null)
                        m_instance = new BtRequestManager();
                    return m_instance;
                }
                finally
                {
                    Monitor.Exit(m_instanceLock);
                }
            }
        }

        /// <summary>
        /// Stops all BarTender requests and aborts any requests that are still running.
        /// </summary>
        public static void Stop()
        {
            Monitor.Enter(m_instanceLock);
            try
            {
                if (m_instance != null)
                {
                    // Failures during shutdown are swallowed so that Stop never throws to its
                    // caller.
                    try
                    {
                        m_instance.StopAndAbortAll();
                    }
                    catch
                    {
                    }
                }
            }
            finally
            {
                Monitor.Exit(m_instanceLock);
            }
        }

        private object m_lock = new object();
        private readonly ServiceProperties _serviceProperties = ServiceProperties.Instance;

        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Construct a BtRequestManager.
        /// </summary>
        private BtRequestManager()
        {
            #region Select the implementation of BarTender Print

            // The engine implementation is chosen once per process from settings. Changing the
            // setting later has no effect on an existing instance.
            if (_serviceProperties.DataServiceSettings.UseBarTenderSDK)
            {                           
                m_engines = new BtEnginesSdk();
            }
            else
            {
                m_engines = new BtEnginesDirect();
            }

            #endregion

            #region Set-up temporary formats folder.

            this.m_tempFormats = new Dictionary<string, object>();
            this.m_formatDir = _serviceProperties.DataServiceSettings.TempFormatDirectory;
            this.m_deleteFormats = _serviceProperties.DataServiceSettings.DeleteTempFormats;
            this.m_reuseFormats = _serviceProperties.DataServiceSettings.ReuseTempFormats;

            // An empty setting falls back to the system temp path. A configured folder is created
            // if it is missing.
            if (!String.IsNullOrEmpty(m_formatDir))
                Directory.CreateDirectory(this.m_formatDir);
            else
                Support.Utils.GetTempPath(out this.m_formatDir);
            #endregion
            m_controller = new BtRequestsController<string>(_serviceProperties.DataServiceSettings.RequestManagerTimeout);
            m_controller.IdleTimeout += new EventHandler(m_controller_IdleTimeout);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Executes an XML request sent from the client.
        /// </summary>
        /// <param name="xml">The request.</param>
        /// <returns>The result of the request.</returns>
        public BtRequestResult Execute(string xml)
        {
            return Execute(xml, System.Guid.NewGuid());
        }
    
        /// <summary>
        /// Executes an XML request sent from the client.
        /// </summary>
        /// <param name="xml">The request.</param>
        /// <param name="requestGuid">The guid of the request.</param>
        /// <returns></returns>
        public BtRequestResult Execute(string xml, System.Guid requestGuid)
        {
            BtRequestResult result = null;
            
            // An empty guid is replaced, so every request can be tracked and aborted by a unique
            // id.
            if (requestGuid == System.Guid.Empty)
                requestGuid = System.Guid.NewGuid();
            // Save request and response into specified directory.
            string xmlDir = _serviceProperties.DataServiceSettings.XmlRequestDirectory;

            string strDateTime = string.Empty;

            if (!string.IsNullOrEmpty(xmlDir))
            {
                // The timestamp names the folder that holds both the request and the response.
                // With 0.1 ms resolution, two requests in the same tick would share a folder.
                strDateTime = DateTime.Now.ToString("yyMMdd_HH.mm.ss.ffff");
                
                // m_lock serializes only the trace file writes. Request execution itself is not
                // serialized.
                Monitor.Enter(m_lock);
                try
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(xml))
                        {
                            // This marker text is removed from the request before it is saved to
                            // the trace file.
                            string requestXmlData = xml.Replace("{F2CD0103-0CF0-4c78-B301-959FD73213C5}", "");

                            string requestXmlFolder = xmlDir + "\\" + strDateTime + "\\";
                            Directory.CreateDirectory(requestXmlFolder);

                            StreamWriter sw = new StreamWriter(requestXmlFolder + "Request.xml.txt", false, Encoding.Unicode);
                            sw.Write(requestXmlData);
                            sw.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        DataServiceTrace.TraceError(MsgNum.IDS_WRITE_XML_REQUEST_FAILED, DataServiceTrace.CategoryBtSystemService, BtSystem.BtStringResources.BtStrings.IDS_COULDNT_SAVE_XML_REQUEST + ": ", ex);
                    }
                }
                finally
                {
                    Monitor.Exit(m_lock);
                }
            }

            try
            {
                // Registering the request keeps the controller from going idle while the engine
                // runs. If Execute throws, the entry is not removed here.
                m_controller.Add(requestGuid, null);
                result = m_engines.Execute(xml, requestGuid);
                m_controller.Remove(requestGuid);
            }
            catch (Exception ex)
            {
                // Engine failures are only traced at verbose level. The caller receives null.
                string strMsg = string.Format(BtSystem.BtStringResources.BtStrings.IDS_REQUEST_FAILED, BtSystem.BtStringResources.BtStrings.IDS_DATASERVICE_NAME, BtSystem.BtStringResources.BtStrings.IDS_BARTENDER) + ": " + DataServiceTrace.ExceptionCompositeMessage(ex);
                DataServiceTrace.TraceVerbose(MsgNum.IDS_BARTENDER_REQUEST_FAILED, DataServiceTrace.CategoryBtSystemService, strMsg);
            }

            if (!string.IsNullOrEmpty(xmlDir))
            {
                Monitor.Enter(m_lock);
                try
                {
                    try
                    {
                        // A response is saved only for a non-null result with text, so a failed
                        // request leaves a folder that contains only Request.xml.txt.
                        if (result != null && !string.IsNullOrEmpty(result.Response))
                        {
                            string responseXmlFolder = xmlDir + "\\" + strDateTime + "\\";
                            Directory.CreateDirectory(responseXmlFolder);

                            StreamWriter sw = new StreamWriter(responseXmlFolder + "Response.xml.txt", false, Encoding.Unicode);
                            sw.Write(result.Response);
                            sw.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        DataServiceTrace.TraceError(MsgNum.IDS_WRITE_XML_REQUEST_FAILED, DataServiceTrace.CategoryBtSystemService, BtSystem.BtStringResources.BtStrings.IDS_COULDNT_SAVE_XML_REQUEST + ": ", ex);
                    }
                }
                finally
                {
                    Monitor.Exit(m_lock);
                }
            }
                       
            return result;
        }

        /// <summary>
        /// Aborts all ongoing requests and stops the service.
        /// </summary>
        public void StopAndAbortAll()
        {
            // The controller is cleared first, then the engines are stopped, and only then are
            // format files deleted, so no running engine still holds them open.
            m_controller.Clear();
            m_engines.StopAndAbortAll();
            DeleteTempFormats();
        }

        /// <summary>
        /// Abort the Request with the specified Gui.
        /// </summary>
        /// <param name="requestGuid">The guid of the request.</param>
        public void Abort(System.Guid requestGuid)
        {
            m_engines.Abort(requestGuid);
        }

        #region Temporary Formats

        /// <summary>
        /// Retrieves the path of a temporary format file for the given base file name,
        /// if found in the pool of format files associated with this instance of the 
        /// ApplicationManager. If not found, the empty string is returned.
        /// </summary>
        /// <param name="baseFilename"></param>
        public string GetTempFormat(string baseFilename)
        {
            // Any use of temp formats resets the idle timer that would otherwise delete them.
            m_controller.ResetTimer();
            string filename = String.Empty;
            lock (m_tempFormats)
            {
                try
                {
                    filename = PathFromFilename(baseFilename);
                    if (m_tempFormats.ContainsKey(filename))
                        return filename;
                    else
                        return String.Empty;
                }
                catch
                {
                }
            }

            // This is reached only if PathFromFilename throws, and then filename is still empty.
            return filename;
        }
        
        public string CreateTempFormat(string baseFilename, byte[] formatBlob)
        {
            m_controller.ResetTimer();
            string filename = String.Empty;
            lock (m_tempFormats)
            {
                try
                {
                    // With reuse on, the file is named after baseFilename and can be shared across
                    // requests. Otherwise a new timestamped name is made for each call.
                    if (m_reuseFormats)
                        filename = PathFromFilename(baseFilename);
                    else
                    {
                        string sDateStamp = DateTime.Now.ToString("yyMMdd_HH.mm.ss.ffff") + "_" + Guid.NewGuid().ToString("N");
                        filename = PathFromFilename(sDateStamp);
                    }

                    // An existing file is reused as is. The blob is not compared with it.
                    if (!File.Exists(filename))
                        Support.Utils.DecompressBlobToFile(formatBlob, filename);

                    // This will only add if it doesn't already exist.
                    if (m_deleteFormats && !m_tempFormats.ContainsKey(filename))
                        m_tempFormats.Add(filename, null);
                }
                catch (Exception ex)
                {
                    DataServiceTrace.TraceError(MsgNum.IDS_CREATE_TEMPLATE_FILE_FAILED, DataServiceTrace.CategoryBtSystemService,
                                                string.Format(BtSystem.BtStringResources.BtStrings.IDS_CANNOT_CREATE_TEMPORARY_FORMAT_FILE, filename) + ": ", ex);
                    filename = String.Empty;
                }
            }
            return filename;
        }

        #endregion // Temporary Formats

        #endregion // Methods
     
        #region Private methods

        /// <summary>
        /// Deletes all temporary format files managed by this instance of the ApplicationManager.
        /// </summary>
        private void DeleteTempFormats()
        {
            if (!m_deleteFormats)
                return;

            lock (m_tempFormats)
            {
                try
                {
                    // One failed delete ends the loop, and the Clear is skipped, so the remaining
                    // entries are tried again on the next cleanup.
                    foreach (object filename in m_tempFormats.Keys)
                        File.Delete(filename as string);
                    m_tempFormats.Clear();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Given a filename for a temp format, return a full PathFromFilename.
        /// </summary>
        /// <param name="baseFilename"></param>
        /// <returns></returns>
        private string PathFromFilename(string baseFilename)
        {
            // Every temp format gets a .btw extension inside m_formatDir.
            return this.m_formatDir + @"\" + baseFilename + ".btw";
        }

        #endregion

        #region Event handlers

        // Threads that are idle too long are assumed dead and are deleted.
        void m_controller_IdleTimeout(object sender, EventArgs e)
        {
            // An idle timeout deletes every tracked temp format, so files for requests still in
            // progress may be removed too.
            DeleteTempFormats();
        }

        #endregion

        #region Data Members

        /// <summary>
        /// The singleton instance of the request manager.
        /// </summary>
        static private BtRequestManager m_instance = null;
        static private object m_instanceLock = new object();

        /// <summary>
        /// The thread Engines.
        /// </summary>
        private  BtEngines m_engines;
        
        /// <summary>
        /// Holds a controller for Request.
        /// </summary>
        private  BtRequestsController<string> m_controller;

        /// <summary>
        /// List of temporary formats for this manager.
        /// </summary>
        private Dictionary<string,object> m_tempFormats;
        /// <summary>
        /// Location of the temporary formats folder.
        /// </summary>
        private string m_formatDir;
        /// <summary>
        /// Indicates whether this manager deletes temporary formats when its finished.
        /// </summary>
        private bool m_deleteFormats;
        /// <summary>
        /// Indicates whether Client hint that formats can be reused between requests.
        /// </summary>
        private bool m_reuseFormats;

        /// <summary>
        /// Version number of BarTender request and response XML documents.
        /// </summary>
        public const string XmlRequestVersion = "2.0";

        #endregion
    }

    /// <summary>
    /// A result of a BarTender request executed by a worker thread.
    /// Contains XML string from BarTender, Pmt messages and a response.
    /// </summary>
    public class BtRequestResult
    {
        #region Members

        /// <summary> Messages from BarTender. </summary>
        private PmtMessage[] m_messages;
        /// <summary> Response XML string from BarTender. </summary>
        private string m_response;
        /// <summary> Messages from BarTender. </summary>
        public PmtMessage[] Messages { get { return m_messages; } set { m_messages = value; } }
        /// <summary> Response XML string from BarTender. </summary>
        public string Response { get { return m_response; } set { m_response = value; } }

        #endregion
    }
}
