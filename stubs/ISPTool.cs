/*
 * Stand-in for the NUC100 ISP programmer. "ver" prints the version kept from the last burned
 * image; "isp <bin>" burns the bin when a camera of UVC_DEVICES has unit 11's second byte at F1.
 */
using System;
using System.IO;
using System.Linq;

namespace ISPTool
{
    static class Program
    {
        static void Main(string[] args)
        {
            string strDevices = Environment.GetEnvironmentVariable("UVC_DEVICES") ?? "";
            string[] aDevices = File.Exists(strDevices) ? File.ReadAllLines(strDevices).Where(x => x.Contains("=")).ToArray() : new string[0];
            string strImage = strDevices + ".img";
            if (args.Length > 0 && args[0] == "ver" && aDevices.Length > 0)
            {
                Console.WriteLine("current version: " + (File.Exists(strImage) ? BitConverter.ToUInt32(File.ReadAllBytes(strImage), 0) : 0));
                return;
            }
            if (args.Length < 2 || !aDevices.Any(x => x.Split('=')[1].Split(' ').Skip(1).FirstOrDefault() == "F1"))
            {
                Console.WriteLine("cannot find device");
                return;
            }
            try
            {
                byte[] aBin = File.ReadAllBytes(args[1]);
                for (int i = 0; i < aBin.Length; i += 24)
                {
                    Console.WriteLine("wr pkt=" + (i / 24));
                }
                File.WriteAllBytes(strImage, aBin);
                Console.WriteLine("success");
            }
            catch (Exception)
            {
                Console.WriteLine("fail");
            }
        }
    }
}
