/*
 * Entry point that passes the singleton DependencyFactory and the command-line arguments to the
 * shared service host.
 */
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter
{
	public static class Program
	{
		public static async Task Main(string[] args) => await ServiceProgram.Main(DependencyFactory.Instance, args);
	}
}
