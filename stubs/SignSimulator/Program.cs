// Sign simulator: one NTCIP 1203 DMS sign module answering SNMPv1, a stand-in for the device (see SignModule).
// Usage: SignSimulator ADDRESS PORT VALUES_FILE
using System;
using System.Net;
using System.Threading;

namespace SignSimulator
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var module = new SignModule(new IPEndPoint(IPAddress.Parse(args[0]), int.Parse(args[1])), args[2]))
            {
                Console.WriteLine($"Sign module answering SNMPv1 on {args[0]}:{module.Port} with the objects of {args[2]}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
