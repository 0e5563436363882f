/*
 * Collects trace messages into an XML Trace document and sends it as ASCII text over a TCP
 * connection to a configured server. Write only appends a Message element with a Date and an
 * optional Category attribute. WriteLine, Close and Dispose call Flush, which sends the whole
 * batch and then clears it. The connection is opened in the constructor. After each successful
 * connect, a Login element carrying ModuleID is sent before anything else. While disconnected,
 * Flush tries to reconnect only after RetryConnect seconds have passed since the last attempt;
 * until then it keeps the batch and returns.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Xml;
using System.Configuration;

namespace BelneVel.EscDiagnosis
{
    public class TraceViewListener : TextWriterTraceListener
    {
		#region Private Members

		private string Server;
        private int Port;
        private long RetryConnect;
        private long NextRetryTime;
        private TcpClient m_tcpc;
		private Stream m_outStream;
		private System.Text.Encoding ASCII = System.Text.Encoding.ASCII; 
        /// <summary>
        /// Holds the tick count at the moment the field is initialised, and is sent as the Login
        /// element's text on every successful connect.
        /// </summary>
        private string ModuleID = DateTime.Now.Ticks.ToString();
		private XmlDocument xmlDoc;
		private string strDateFormat = "yyyy-MM-dd HH:mm:ss";

        public string CategoryInfo { get { return TraceLevel.Info.ToString(); } }
        public string CategoryWarning { get { return TraceLevel.Warning.ToString(); } }
        public string CategoryError { get { return TraceLevel.Error.ToString(); } }
        public string CategoryException { get { return "Exception"; } }
		#endregion

		/// <summary>
		/// Reads the appSettings keys ListenerIP, ListenerPort and RetryConnect, falling back to
		/// defaults. A failed connection leaves the listener disconnected rather than throwing.
		/// </summary>
		public TraceViewListener()
		{
            Server = GetValue("ListenerIP", "127.0.0.1");
            Port = GetValue("ListenerPort", 8002);
            RetryConnect = GetValue("RetryConnect", 60);
            InitSocket();
		}

        public TraceViewListener(string server, int port, long retryConnect)
        {
            Server = server;
            Port = port;
            RetryConnect = retryConnect;
            InitSocket();
        }

        private bool InitSocket()
        {
            // Sets the earliest time of the next reconnect attempt whether or not this attempt
            // succeeds; with RetryConnect 60 that is 600,000,000 ticks from now.
            NextRetryTime = DateTime.Now.Ticks + RetryConnect * TimeSpan.TicksPerSecond;
            bool ret = Connect();
            if (ret)
            {
                // On success a login element carrying ModuleID is sent at once; the pending batch
                // is kept aside meanwhile and sent after it.
                XmlDocument pending = xmlDoc;
                xmlDoc =  new XmlDocument();
                xmlDoc.LoadXml("<Login>" + ModuleID + "</Login>");
                Flush();
                xmlDoc = pending;
            }
            return ret;
        }

        private string GetValue(string key, string defVal)
        {
            foreach (string k in System.Configuration.ConfigurationManager.AppSettings.AllKeys)
            {
                if (k == key)
                    return System.Configuration.ConfigurationManager.AppSettings[k];
            }
            return defVal;
        }

        /// <summary>
        /// A value that does not parse as an integer yields the default, so ListenerPort "abc"
        /// gives 8002.
        /// </summary>
        private int GetValue(string key, int defVal)
        {
            foreach (string k in System.Configuration.ConfigurationManager.AppSettings.AllKeys)
            {
                if (k == key)
                {
                    try
                    {
                        return Int32.Parse(System.Configuration.ConfigurationManager.AppSettings[k]);
                    }
                    catch { return defVal; }
                }
            }
            return defVal;
        }
	
		#region Properties
		/// <summary>
		/// Only tracks whether the client object exists; a dropped peer is noticed only when a
		/// write fails.
		/// </summary>
		public bool IsConnected
		{ get{ return !(m_tcpc == null); } }
		#endregion





		#region Connection Methods

		private bool Connect()
		{
			IPHostEntry hostEntry = null;
			
			try
			{
                hostEntry = Dns.GetHostEntry(Server);
                if(hostEntry == null) return false;
                m_tcpc = new TcpClient();
                m_tcpc.SendTimeout = 1;
                m_tcpc.Connect(Server, Port);
				m_outStream = m_tcpc.GetStream();
			}
			catch(Exception)
			{
                // lookup or connection error
                if (m_tcpc != null) m_tcpc.Close();
				m_tcpc= null;
                return false;
			}
            return true;
		}
	
        public override void Close()
		{
            if (IsConnected) 
            {
                Flush();
                m_tcpc.Close();
            }
            m_tcpc = null;
		}

        public override void Flush()
        {
            if(!IsConnected)
            {
                // Inside the retry window the batch stays in xmlDoc, so later Write calls keep
                // adding to it.
                if (DateTime.Now.Ticks < NextRetryTime)
                    return;

                // A successful reconnect sends the Login element first through a nested Flush,
                // which is already connected and so does not retry again.
                if (!InitSocket()) 
                   return;
            }
            if (xmlDoc == null) return;                
            // The whole Trace element, holding every buffered message, goes out as one string with
            // no delimiter added.
            string message = xmlDoc.DocumentElement.OuterXml;
            Byte[] outbytes = ASCII.GetBytes(message);
            try
            {                
               m_outStream.Write(outbytes,0,outbytes.Length);
            }
            catch(Exception)
            {
               // sending error
               if (m_tcpc != null) m_tcpc.Close();
               m_tcpc= null;
            }
            // The batch is cleared after the attempt even if the write threw.
            xmlDoc = null;
        }

		protected override void Dispose(bool disposing)
		{
			if(disposing) Close();
			
            base.Dispose(disposing); 
		}

        private void WriteToServer(string message, string category)
        {
            if(xmlDoc == null)
            {
                xmlDoc =  new XmlDocument();
                xmlDoc.LoadXml("<Trace></Trace>");
            }

			// The root element is Trace, so this always finds the node that the messages are
			// appended to.
			XmlNode node = xmlDoc.SelectSingleNode("Trace");
			XmlElement elem  =xmlDoc.CreateElement("Message");
			elem.SetAttribute("Date", DateTime.Now.ToString(strDateFormat));
            // Write(message) passes String.Empty, so those messages carry no Category attribute.
            if (category != String.Empty)
				elem.SetAttribute("Category", category);
			elem.InnerText = message;
			node.AppendChild(elem);
        }

		public override void Write(string message, string category)
		{
            WriteToServer(message, category);
		}

		public override void Write(string message)
		{
			Write(message, String.Empty);
		}

		public override void WriteLine(string message, string category)
		{
			// Unlike Write, each WriteLine sends at once, together with any messages buffered
			// earlier by Write.
			Write(message, category);
			Flush();
		}

		public override void WriteLine(string message)
		{
			Write(message);
            Flush();
		}

		public override void WriteLine(Object msg)
		{
			WriteLine(msg.ToString());
		}

		public override void WriteLine(Object msg,string category)
		{
			WriteLine(msg.ToString(), category);
		}
		#endregion
    }
}
