// Stand-in for the robot controller's ESC service (WNS_EscService): instead of reading the
// safety circuit it serves the telegram written in a plain text file. It is not the
// controller's real service.
using System;
using System.Globalization;
using System.IO;

namespace WNS_EscService
{
	public class EscFuncProxy : MarshalByRefObject, IEscFuncProxy
	{
		private static string dataFile = string.Empty;
		private static uint version = 0xA0;
		private int tableSize = 0;
		private bool resetExecuted = false;

		/// <summary>
		/// The text file read on every ReadData: the node count, then the telegram's words in hex.
		/// </summary>
		public static string DataFile
		{
			get { return dataFile; }
			set { dataFile = value; }
		}

		public static uint Version
		{
			get { return version; }
			set { version = value; }
		}

		public int TableSize
		{
			set { tableSize = value; }
		}

		public bool ResetExecuted
		{
			get { return resetExecuted; }
			set { resetExecuted = value; }
		}

		/// <summary>
		/// The published object lives as long as the service.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void Init(ref uint noWords)
		{
			int noNodes;
			noWords = (uint)ReadFile(out noNodes).Length;
		}

		public void GetNodes(ref uint noNodes)
		{
			int count;
			ReadFile(out count);
			noNodes = (uint)count;
		}

		public void DeInit()
		{
		}

		/// <summary>
		/// The controller resets the ESC and reports it through ResetExecuted.
		/// </summary>
		public void EscResetRequest()
		{
			resetExecuted = true;
		}

		public uint GetVersion()
		{
			return version;
		}

		/// <summary>
		/// Returns TableSize words: the file's words, then zeros.
		/// </summary>
		public uint[] ReadData(ref int noNodes)
		{
			uint[] words = ReadFile(out noNodes);
			uint[] table = new uint[tableSize];
			Array.Copy(words, table, Math.Min(words.Length, tableSize));
			return table;
		}

		private static uint[] ReadFile(out int noNodes)
		{
			string[] fields = File.ReadAllText(dataFile).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			noNodes = int.Parse(fields[0]);
			uint[] words = new uint[fields.Length - 1];
			for (int i = 0; i < words.Length; i++)
			{
				words[i] = uint.Parse(fields[i + 1], NumberStyles.HexNumber);
			}
			return words;
		}
	}
}
