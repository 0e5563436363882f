// Stand-in for the robot controller's ESC service (WNS_EscService): publishes one EscFuncProxy
// over .NET Remoting, as the controller does. It is not the controller's real service.
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using Microsoft.Win32;

namespace WNS_EscService
{
	public class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: WNS_EscService.exe DATAFILE [PORT] [VERSION]");
				return 2;
			}
			int port = (args.Length > 1) ? int.Parse(args[1]) : 6500;
			uint version = (args.Length > 2) ? uint.Parse(args[2], NumberStyles.HexNumber) : 0xA0;
			Start(args[0], port, version);
			Console.WriteLine("ESC service stand-in: tcp://localhost:" + port + "/WNS_EscService.IEscFuncProxy serves " + args[0]);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		/// <summary>
		/// Publishes the service on loopback and writes its port.
		/// </summary>
		public static void Start(string dataFile, int port, uint version)
		{
			EscFuncProxy.DataFile = dataFile;
			EscFuncProxy.Version = version;
			Hashtable properties = new Hashtable();
			properties["port"] = port;
			properties["bindTo"] = "127.0.0.1";
			ChannelServices.RegisterChannel(new TcpChannel(properties, null, null), false);
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(EscFuncProxy), "WNS_EscService.IEscFuncProxy", WellKnownObjectMode.Singleton);
			WritePort(port);
		}

		/// <summary>
		/// Writes the port where the controller's installation keeps it, for EscProxy to read.
		/// </summary>
		public static void WritePort(int port)
		{
			RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\LANDALIA Roboter GmbH\EscDiagnosis");
			key.SetValue("EscResetPort", port, RegistryValueKind.DWord);
			key.Close();
		}
	}
}
