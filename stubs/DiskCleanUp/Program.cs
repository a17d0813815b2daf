// Stand-in for the disk clean-up tool. It cleans nothing: it logs which instance it was asked to
// clean, from its "-vmname:<name>" argument, and exits with 0.
namespace BrilaLix.DiskCleanUp
{
    using BrilaLix.Common;

    public static class Program
    {
        public static int Main(string[] args)
        {
            Logger.Info("Disk clean-up asked for " + args[0].Substring("-vmname:".Length));
            return 0;
        }
    }
}
