// Stand-in for FDO's connection types (OSGeo.FDO.Connections) and its exception (OSGeo.FDO.Common):
// what FDO_Com and the AutoCAD Map stand-in use of a provider connection.
namespace OSGeo.FDO.Connections
{
	public enum ConnectionState
	{
		ConnectionState_Closed,
		ConnectionState_Open
	}

	public interface IConnection
	{
		ConnectionState ConnectionState { get; }
		ConnectionState Open();
		void Close();
	}
}

namespace OSGeo.FDO.Common
{
	public class Exception : System.Exception
	{
		public Exception(string message) : base(message)
		{
		}
	}
}
