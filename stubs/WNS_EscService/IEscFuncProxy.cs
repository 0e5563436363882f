// Stand-in for the robot controller's ESC service (WNS_EscService): the remoting interface,
// with only the members that EscProxy calls. It is not the controller's real service.
using System;

namespace WNS_EscService
{
	public interface IEscFuncProxy
	{
		int TableSize { set; }
		bool ResetExecuted { get; set; }
		void Init(ref uint noWords);
		void GetNodes(ref uint noNodes);
		void DeInit();
		void EscResetRequest();
		uint GetVersion();
		uint[] ReadData(ref int noNodes);
	}
}
