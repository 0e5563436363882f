using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace BelneVel.EscDiagnosis
{
	/// <summary>
	/// Configuration of the node networks: the icon of each node type, read from the settings
	/// file, and one NetConfig for each network that EscDiagUi has built.
	/// </summary>
	public class EscConfig
	{
		private ImageList iconLibrary = new ImageList();
		private Hashtable icons = new Hashtable();
		private ArrayList netLibrary = new ArrayList();

		public ImageList IconLibrary
		{
			get
			{
				return iconLibrary;
			}
			set
			{
				iconLibrary = value;
			}
		}

		/// <summary>
		/// Index into IconLibrary for each EscData.EscNodeType.
		/// </summary>
		public Hashtable Icons
		{
			get
			{
				return icons;
			}
		}

		public ArrayList NetLibrary
		{
			get
			{
				return netLibrary;
			}
		}

		/// <summary>
		/// Reads the icon index of each node type from fileName, or from "assemblyName.xml" in
		/// the application's folder when fileName is null. Runs again after a controller reset,
		/// so the networks built before are dropped.
		/// </summary>
		public void Load(string assemblyName, string fileName)
		{
			netLibrary.Clear();
			icons.Clear();
			if (fileName == null)
			{
				fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyName + ".xml");
			}
			if (!File.Exists(fileName))
			{
				Trace.WriteLine("EscConfig.Load: " + fileName + " not found.", TraceLevel.Warning.ToString());
				return;
			}
			XmlDocument doc = new XmlDocument();
			doc.Load(fileName);
			foreach (XmlElement icon in doc.SelectNodes("/EscDiagnosis/Icon"))
			{
				EscData.EscNodeType nodeType = (EscData.EscNodeType)Enum.Parse(typeof(EscData.EscNodeType), icon.GetAttribute("NodeType"));
				icons[nodeType] = int.Parse(icon.GetAttribute("Index"));
			}
		}

		/// <summary>
		/// Names every node of the networks after the translation of its node type.
		/// </summary>
		public void UpdateLanguage(EscDiagUi.GetTranslation translation)
		{
			foreach (NetConfig net in netLibrary)
			{
				foreach (NodeConfig control in net.ChildNodes)
				{
					foreach (NodeConfig node in control.ChildNodes)
					{
						node.NodeName = translation(node.NodeType.ToString());
					}
				}
			}
		}

		/// <summary>
		/// One network: its control nodes, one for each level of the signature.
		/// </summary>
		public class NetConfig
		{
			private string nodeName = string.Empty;
			private ArrayList childNodes = new ArrayList();

			public string NodeName
			{
				get
				{
					return nodeName;
				}
				set
				{
					nodeName = value;
				}
			}

			public ArrayList ChildNodes
			{
				get
				{
					return childNodes;
				}
			}
		}

		public class NodeConfig
		{
			private string nodeName;
			private string shortCut;
			private string configName = string.Empty;
			private EscData.EscNodeType nodeType;
			private int ordinal = 0;
			private int iconIndex = 0;
			private bool isSelected = false;
			private ArrayList childNodes = new ArrayList();
			private ArrayList signalList = new ArrayList();

			/// <summary>
			/// A control node with one child for each character of the signature: the character
			/// is the child's node type in hex, and indices[k] its position in the telegram.
			/// </summary>
			public NodeConfig(string name, string shortCut, string signature, Hashtable icons, int[] indices)
				: this(EscData.EscNodeType.Control, name, shortCut, icons)
			{
				EscData.EscNodeData signals = new EscData.EscNodeData(null, EscData.NUM_OF_DIAGBYTES);
				for (int k = 0; k < signature.Length; k++)
				{
					EscData.EscNodeType type = (EscData.EscNodeType)Convert.ToByte(signature.Substring(k, 1), 16);
					NodeConfig node = new NodeConfig(type, type.ToString(), type.ToString(), icons);
					// copied at once, the caller reuses the array for the next level
					node.ordinal = indices[k];
					foreach (EscData.BitDescriptor bit in signals.Values)
					{
						node.signalList.Add(new EscSignal(bit.Name, true, 0, 2));
					}
					childNodes.Add(node);
				}
			}

			private NodeConfig(EscData.EscNodeType nodeType, string name, string shortCut, Hashtable icons)
			{
				this.nodeType = nodeType;
				this.nodeName = name;
				this.shortCut = shortCut;
				if (icons.ContainsKey(nodeType))
				{
					this.iconIndex = (int)icons[nodeType];
				}
			}

			public string NodeName
			{
				get
				{
					return nodeName;
				}
				set
				{
					nodeName = value;
				}
			}

			public string ShortCut
			{
				get
				{
					return shortCut;
				}
				set
				{
					shortCut = value;
				}
			}

			public string ConfigName
			{
				get
				{
					return configName;
				}
				set
				{
					configName = value;
				}
			}

			public EscData.EscNodeType NodeType
			{
				get
				{
					return nodeType;
				}
				set
				{
					nodeType = value;
				}
			}

			/// <summary>
			/// The node's position in the telegram's node list.
			/// </summary>
			public int Ordinal
			{
				get
				{
					return ordinal;
				}
			}

			public int IconIndex
			{
				get
				{
					return iconIndex;
				}
				set
				{
					iconIndex = value;
				}
			}

			public bool IsSelected
			{
				get
				{
					return isSelected;
				}
				set
				{
					isSelected = value;
				}
			}

			public ArrayList ChildNodes
			{
				get
				{
					return childNodes;
				}
			}

			/// <summary>
			/// The EscSignal rows that NodeStatus shows for this node.
			/// </summary>
			public ArrayList SignalList
			{
				get
				{
					return signalList;
				}
			}
		}

		public class EscSignal
		{
			private string tag;
			private bool enable;
			private int iconOn;
			private int iconOff;

			public EscSignal(string tag, bool enable, int iconOn, int iconOff)
			{
				this.tag = tag;
				this.enable = enable;
				this.iconOn = iconOn;
				this.iconOff = iconOff;
			}

			/// <summary>
			/// The signal's name in EscData's BitList.
			/// </summary>
			public string Tag
			{
				get
				{
					return tag;
				}
			}

			public bool Enable
			{
				get
				{
					return enable;
				}
			}

			public int IconOn
			{
				get
				{
					return iconOn;
				}
			}

			public int IconOff
			{
				get
				{
					return iconOff;
				}
			}
		}
	}
}
