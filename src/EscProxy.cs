using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using BelneVel.EscDiagnosis;

namespace BelneVel.EscDiagnosis
{
	/// <summary>
	/// Summary description for EscProxy.
	/// </summary>
	public class EscProxy : MarshalByRefObject, IEscInterface
	{
		private const uint uintMarker = 0xFFFFFFFF;
		private const string noSignature = "?";
		
		public enum MfcRevisionType : uint  {
			MFC  = 0xE0,
			MFC2 = 0x80,
			MFC3 = 0xA0,
			NONE = 0xFFFFFFFF
		};
		private WNS_EscService.EscFuncProxy escFuncProxy;
		private bool mIsConnected = false;
		public bool IsConnected 
		{
			get { return mIsConnected; }
			set { mIsConnected = value; }
		}
		private string logFile = string.Empty;
		public string LogFile {
			get { return logFile; }
			set {
				if (value == null) {
					value = string.Empty;
				}
				logFile = value;
			}
		}
		private string landaliaPath = @"SOFTWARE\LANDALIA Roboter GmbH";
		private string escDiagKey = "EscDiagnosis";
		private string lastSignature = noSignature;

		private int EscResetPort
		{
			get 
			{
				int ret = 6500; // default port
				try {
					// should the interface be usable by several W.A.N.D. on different ports
					// then this port number must be picked from registry
					RegistryKey HklmKey = Registry.LocalMachine.OpenSubKey(landaliaPath + @"\" + escDiagKey);
					if (HklmKey != null) {
						// The registry value must be a DWORD; any other type makes the cast throw
						// and the default port is kept.
						ret = (int)HklmKey.GetValue("EscResetPort", ret);
						HklmKey.Close();
					}
				} catch (Exception ex) {
					ex.ToString();
				}
				return ret;
			}
		}
		private string LastSignature
		{
			get
			{
				try {
					// Until a signature has been stored in this session, the value is read from
					// the registry, creating the subkey if absent.
					if (lastSignature == noSignature) {
						RegistryKey HklmKey = Registry.LocalMachine.OpenSubKey(landaliaPath, true);
						if (HklmKey != null) {
							RegistryKey EscKey = HklmKey.CreateSubKey(escDiagKey);
							string signature = (string)EscKey.GetValue("LastSignature", string.Empty);
							EscKey.Close();
							HklmKey.Close();
							return signature;
						}
					} else {
						return lastSignature;
					}
				} catch (Exception ex) {
					ex.ToString();
				}
				return string.Empty;
			}
			set
			{
				// Only a signature that differs from the one last stored is written.
				if (lastSignature != value) {
					bool doReplace = false;		// do not replace signature with all node types NONE
		           // A signature of only '0' characters is never stored; an empty value is skipped
		           // the same way.
		           foreach(char c in value) {
						if (c != '0') {
							doReplace = true;
							break;
						}
					}
					if (!doReplace) {
						return;
					}
					try {
						RegistryKey HklmKey = Registry.LocalMachine.OpenSubKey(landaliaPath, true);
						if (HklmKey != null) {
							RegistryKey EscKey = HklmKey.CreateSubKey(escDiagKey);
							if (EscKey != null)
							{
								EscKey.SetValue("LastSignature", value);
								lastSignature = value;
								EscKey.Close();
							}
							HklmKey.Close();
						}
					} catch (Exception ex) {
						Debug.WriteLine(ex.ToString(), TraceLevel.Info.ToString());
					}
				}
			}
		}

		private uint[] EscBuffer = new uint[EscData.MAX_TEL_SIZE];
		
		public EscData ProxyData = new EscData();

		public bool ResetExecuted
		{
			get 
			{
				if (escFuncProxy != null) {
					return escFuncProxy.ResetExecuted;
				}
				return false;
			}
			set 
			{
				if (escFuncProxy != null) {
					escFuncProxy.ResetExecuted = value;
				}
			}
		}

		public EscProxy()
		{
			mIsConnected = Connect();
		}

		public bool Connect() 
		{
			try {
				// Activator.GetObject only builds the remote proxy; an unreachable service shows
				// up on the first call, here the TableSize assignment.
				string url = "tcp://localhost:" + EscResetPort.ToString() + "/WNS_EscService.IEscFuncProxy" ;
				escFuncProxy = (WNS_EscService.EscFuncProxy)Activator.GetObject(typeof(WNS_EscService.IEscFuncProxy), url);

				// set correct table size
				escFuncProxy.TableSize = EscData.MAX_TEL_SIZE;
			} catch
			{
				return false;
			}
			mIsConnected = true;
			return true;
		}

		/// <summary>
		/// The finalizer calls the remote service; with no connection the exception is caught in
		/// DeInit.
		/// </summary>
		~EscProxy()
		{
			DeInit();
		}
			

		public int Init()
		{
			uint noBytesRead = 0;
			try
			{
				// Set before the call and cleared in the catch, so IsConnected reflects the
				// outcome of the last remote call.
				mIsConnected = true;
				escFuncProxy.Init(ref noBytesRead);
			}
			catch (Exception)
			{
				mIsConnected = false;
			}
			return (int)noBytesRead;
		}
		public int GetNodes()
		{
			uint noBytesRead = 0;
			try
			{
				mIsConnected = true;
				escFuncProxy.GetNodes(ref noBytesRead);
			}
			catch (Exception)
			{
				mIsConnected = false;
			}
			return (int)noBytesRead;
		}
		public void DeInit()
		{
			try
			{
				mIsConnected = true;
				escFuncProxy.DeInit();
			}
			catch (Exception)
			{
				mIsConnected = false;
			}
		}
		public void EscReset()
		{
			try
			{
				mIsConnected = true;
				escFuncProxy.EscResetRequest();
			}
			catch (Exception)
			{
				mIsConnected = false;
			}
		}	

		public void InitBuffer()
		{
			for(int i = 0; i < EscBuffer.Length; i++)
				EscBuffer[i] = 0;
			
			// Slot 0 is set to the all-ones marker after clearing.
			if (EscBuffer.Length > 0)
				EscBuffer[0] = uintMarker;
		}

		public MfcRevisionType MfcRevision()
		{
			uint mfc;
			try
			{
				mfc = escFuncProxy.GetVersion();
			}
			catch
			{
				return MfcRevisionType.NONE;
			}
			// Only the top three bits are kept, so any version value maps onto MFC, MFC2, MFC3 or
			// 0; a failed call yields NONE.
			mfc &= 0xE0;
			return (MfcRevisionType)mfc;

		}

		private bool IsEscDataType(EscData.EscDataType probe, EscData.EscDataType enumMask)
		{
			// if all of the bits in probe are equal to 1 that are set to 1 in the bit mask,
			//    then is mask is in probe
			if ((probe & enumMask) == enumMask)
			{
				return true;
			}
			return false;
		}

		public EscData Read(bool logging)
		{
			int noNodes = 0;
			bool isDiag = false;	     // diag-datastream
			bool isPicVersion = false;// PIC version datastream
			bool isErrProt = false;		   // error-protocol datastream

			try
			{
				// submit Read request and get a data buffer from escservice
				mIsConnected = true;
				EscBuffer = escFuncProxy.ReadData(ref noNodes);
			}
			catch (Exception)
			{
				mIsConnected = false;
				return null;
			}

			// if data stream is "empty" then return null
			if (EscBuffer[1] == 0) 
			{
				return null;
			}
			// transfer buffer content into data object
			ProxyData.NodeCount = noNodes;
			ProxyData.BytesRead = (ushort)EscBuffer[0];
			ProxyData.Type      = (EscData.EscDataType)EscBuffer[1];
			ProxyData.Status    = (EscData.EscStatus)EscBuffer[2];
			ProxyData.Error     = (EscData.EscError)EscBuffer[3];

			isDiag              = IsEscDataType(ProxyData.Type, EscData.EscDataType.ESC_DATA_DIAG);
			isErrProt           = IsEscDataType(ProxyData.Type, EscData.EscDataType.ESC_DATA_ERRPROT);
			isPicVersion        = IsEscDataType(ProxyData.Type, EscData.EscDataType.ESC_DATA_INFO);

			bool isDirty = false;

			// Header is four words (bytes read, type, status, error); each node record after it
			// takes six words.
			int avail = 4;	// after header bytes
			if (isDiag) 
			{
				for (int i = 0; i < noNodes; i++) 
				{
					ProxyData.NodeList[i].SetValues(EscBuffer, avail);
					if (ProxyData.NodeList[i].IsDirty) 
					{
						isDirty = true;
					}
					avail += EscData.NUM_OF_DIAGBYTES;
				}
			}

			// When the diag block is also present, avail already points past it, so the version
			// records follow the diag records.
			if (isPicVersion) 
			{
				for (int i = 0; i < noNodes; i ++) 
				{
					// Version words sit at offsets 1..4 of the node record, low word first: words
					// 0x34 and 0x12 at +1 and +2 give 0x1234.
					uint newVersion = (EscBuffer[avail+2] << 8) + EscBuffer[avail+1];
					ProxyData.NodeList[i].PicAVersion = newVersion;
					newVersion = (EscBuffer[avail+4] << 8) + EscBuffer[avail+3];
					ProxyData.NodeList[i].PicBVersion = newVersion;
					avail += EscData.NUM_OF_INFO_BYTES;
				}
			}
			
			if (isErrProt) 
			{
				// The error protocol starts after whichever node blocks were present, so this must
				// run after both loops advance avail.
				ProxyData.ErrProt.SetValues(EscBuffer, avail);
			} else {
				ProxyData.ErrProt.HasError = false;
			}
			// build signature string only when no error protocol is submitted 
			// (otherwise the node list may be corrupt)
			if (ProxyData.ErrProt.HasError) 
			{
				// if an error protocol is submitted, then restore last submitted signature from registry
				ProxyData.Signatur = LastSignature;
			} else {
				// The signature is rebuilt when its length differs from the node count or a node
				// changed, which covers a change of node types.
				if (ProxyData.Signatur.Length != noNodes || isDirty) 
				{
					// error protocol data not available, then build signature string from node types and save this
					// signature in private member variable and in registry for further use
					ProxyData.Signatur = string.Empty;
					for(int i = 0; i < noNodes; i++) 
					{
						// One hex digit per node, so a node type above 15 yields two characters
						// and the length check above never matches again.
						ProxyData.Signatur += ((byte)ProxyData.NodeList[i].NodeType).ToString("X");
					}
					LastSignature = ProxyData.Signatur;
				}
			}
			// write data-offline log if something's changed in node states or the error protocol
			if (isDirty)
			{
				// A line is appended only when a node changed, logging is on and a log file name
				// is set.
				if ((logging) && (logFile != string.Empty))
				{
					FileStream logStream = null;
					try
					{
						logStream = new FileStream(logFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
					}
					catch (Exception)
					{
						// An invalid path or a locked file leaves logStream null; the read goes on.
					}
					if (logStream == null)
					{
						Trace.WriteLine("EscProxy: can't open logfile: " + logFile, TraceLevel.Info.ToString());
					}
					else
					{
						StreamWriter sw = new StreamWriter(logStream);
						try
						{
							DateTime dt = DateTime.Now;
							string timeString = dt.Year.ToString("D04") + "-" + dt.Month.ToString("D02") + "-"	+
								dt.Day.ToString("D02") + ";";
							// Fields are separated by ';': date, time with milliseconds, signature,
							// node count, type in hex, status, then every node buffer word in hex.
							sw.Write(timeString);	// only one date per line !
							timeString = dt.Hour.ToString("D02") + ":" + dt.Minute.ToString("D02")	+ ":" +
								dt.Second.ToString("D02") + "." + dt.Millisecond.ToString("D03") + ";";
							sw.Write(timeString);
							sw.Write(ProxyData.Signatur + ";");
							sw.Write(ProxyData.NodeCount.ToString() + ";");
							sw.Write(((byte)ProxyData.Type).ToString("X2") + ";");
							sw.Write(ProxyData.Status.ToString() + ";");
							// write all diagnosis data sets of all nodes in list (regardless this was the INFO or DIAG stream)
							for(int j = 0; j < noNodes; j++) 
							{
								int dataLen = ProxyData.NodeList[j].newBuffer.GetLength(0);
								for(int i = 0; i < dataLen; i++)
								{
									sw.Write(ProxyData.NodeList[j].newBuffer[i].ToString("X2") + ";");
								}
							}
							sw.WriteLine("");
						}
						finally
						{
							sw.Close();
						}
					}
				}
			}
			// Or-ed in so a change stays flagged until the consumer clears it.
			ProxyData.IsDirty |= isDirty;
			ProxyData.initSignatureStrings();
			return ProxyData;
		}
	}
}
