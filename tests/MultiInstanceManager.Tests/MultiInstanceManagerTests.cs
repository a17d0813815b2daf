/*
 * Exercises MultiInstanceManager's create, clone, delete, stop and shortcut-rename calls against
 * the real registry store and the desktop folder. Each test first seeds the state the manager
 * expects: a registered guest through Register, or an entry in one of the manager's static pending
 * lists, which the test then checks is removed. Dispose runs after every test and puts back the
 * VmList captured at construction. It also deletes the guest keys of both test names and both
 * desktop shortcuts.
 */
namespace BrilaLix.MultiInstanceManager.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading.Tasks;
    using BrilaLix.Common;
    using Microsoft.Win32;
    using Xunit;

    /// <summary>
    /// Calls MultiInstanceManager as the controls do, against the real registry store, and removes
    /// the test instances afterwards.
    /// </summary>
    public class MultiInstanceManagerTests : IDisposable
    {
        private const string SourceVm = "Android_9001";
        private const string NewVm = "Android_9002";
        /// <summary>
        /// xUnit builds a new class instance for each test, so this holds the list as it was just
        /// before the current test.
        /// </summary>
        private readonly string[] mVmListBefore = RegistryManager.Instance.VmList;
        private readonly string mDesktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

        public void Dispose()
        {
            RegistryManager.Instance.VmList = mVmListBefore;
            foreach (string vmName in new[] { SourceVm, NewVm })
            {
                // Passing false means no exception when a test never created this key, so cleanup
                // works whichever test ran.
                Registry.CurrentUser.DeleteSubKeyTree(RegistryManager.GuestsKeyPath + vmName, false);
            }
            foreach (string name in new[] { "Old name.lnk", "New name.lnk" })
            {
                // File.Delete gives no error for a file that is absent, so each test can leave
                // either shortcut or neither.
                File.Delete(Path.Combine(mDesktop, name));
            }
        }

        /// <summary>
        /// Reads the whole list, appends, and assigns it back; duplicates are not checked, so each
        /// test registers a name once.
        /// </summary>
        private static InstanceRegistry Register(string vmName)
        {
            RegistryManager.Instance.VmList = RegistryManager.Instance.VmList.Concat(new[] { vmName }).ToArray();
            return RegistryManager.Instance.Guest[vmName];
        }

        [Fact]
        public void FreshInstanceIsRegisteredWithItsEngineSettingsAndNamed()
        {
            // The assertions trace these values: cpu 4 to VCPUs, ram 3072 to Memory, and abivalue
            // "1" into the boot parameters.
            string engineSettings = "{\"cpu\":4,\"ram\":3072,\"abivalue\":\"1\"}";
            Tuple<string, string> named = null;
            Action<string, string> handler = (vmName, displayName) => named = Tuple.Create(vmName, displayName);
            // The pending entry is placed first, as a caller would; the final assertion checks
            // that creation removed it.
            MultiInstanceManager.sCreatingNewInstancesList.Add(NewVm, new[] { engineSettings }.ToList());
            MultiInstanceManager.Instance.UpdateDisplayName += handler;
            MultiInstanceManager.Instance.CreateNewInstance(true, NewVm, engineSettings, null);
            MultiInstanceManager.Instance.UpdateDisplayName -= handler;

            Assert.Contains(NewVm, RegistryManager.Instance.VmList);
            InstanceRegistry guest = RegistryManager.Instance.Guest[NewVm];
            Assert.Equal(4, guest.VCPUs);
            Assert.Equal(3072, guest.Memory);
            Assert.Equal("1", Utils.GetValueInBootParams("abivalue", NewVm, ""));
            Assert.False(MultiInstanceManager.sCreatingNewInstancesList.ContainsKey(NewVm));
            // The expected name is the product display name, a space, then "9002", the number
            // after the underscore in "Android_9002".
            Assert.Equal(Tuple.Create(NewVm, Strings.ProductDisplayName + " 9002"), named);
        }

        [Fact]
        public void CloneTakesSourceBootParametersAndFpsAndTheEngineSettings()
        {
            InstanceRegistry source = Register(SourceVm);
            source.FPS = 30;
            source.BootParameters = "abivalue=1 fps=30";
            string engineSettings = "{\"cpu\":1,\"ram\":1024}";
            // A clone's pending entry holds the source name first, then the engine settings.
            MultiInstanceManager.sCreatingCloneInstancesList.Add(NewVm, new[] { SourceVm, engineSettings }.ToList());
            MultiInstanceManager.Instance.CreateNewInstance(false, NewVm, SourceVm, engineSettings);

            InstanceRegistry clone = RegistryManager.Instance.Guest[NewVm];
            // Boot parameters and FPS are copied from the source, while CPU and memory below come
            // from the engine settings (1 and 1024), not from the source.
            Assert.Equal("abivalue=1 fps=30", clone.BootParameters);
            Assert.Equal(30, clone.FPS);
            Assert.Equal(1, clone.VCPUs);
            Assert.Equal(1024, clone.Memory);
            Assert.False(MultiInstanceManager.sCreatingCloneInstancesList.ContainsKey(NewVm));
        }

        [Fact]
        public void DeleteUnregistersTheInstanceAndTellsTheWindow()
        {
            Register(NewVm).DisplayName = "To delete";
            string deleted = null;
            Action<string> handler = vmName => deleted = vmName;
            MultiInstanceManager.sDeletingInstancesList.Add(NewVm);
            MultiInstanceManager.Instance.InstanceDeleted += handler;
            MultiInstanceManager.Instance.DeleteInstance(NewVm);
            MultiInstanceManager.Instance.InstanceDeleted -= handler;

            Assert.DoesNotContain(NewVm, RegistryManager.Instance.VmList);
            // OpenSubKey returns null for a missing key, so this proves the guest's whole registry
            // key is gone.
            Assert.Null(Registry.CurrentUser.OpenSubKey(RegistryManager.GuestsKeyPath + NewVm));
            Assert.DoesNotContain(NewVm, MultiInstanceManager.sDeletingInstancesList);
            Assert.Equal(NewVm, deleted);
        }

        [Fact]
        public async Task StopSendsQuitToTheClientPort()
        {
            // Binding port 0 lets the system pick a free port; the probe is stopped so
            // HttpListener can take that same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // StopInstance looks up this port to know where to send its request.
            Register(NewVm).ClientPort = port;
            using (HttpListener client = new HttpListener())
            {
                client.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
                client.Start();
                // The wait starts before StopInstance so the request it sends has a listener
                // ready.
                Task<HttpListenerContext> request = client.GetContextAsync();
                MultiInstanceManager.Instance.StopInstance(NewVm);

                // If no request arrives within 10 seconds, WhenAny returns the delay task and the
                // test fails instead of hanging.
                Assert.Same(request, await Task.WhenAny(request, Task.Delay(10000)));
                HttpListenerContext context = await request;
                Assert.Equal("/quit", context.Request.Url.AbsolutePath);
                // Closing the response answers the request that StopInstance sent.
                context.Response.Close();
            }
        }

        [Fact]
        public void ShortcutIsRenamedToTheCurrentNameOnlyWhenItExists()
        {
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(mDesktop);
            Register(NewVm).DisplayName = "New name";
            // The file is plain text, not a real shortcut; the test checks only that it is moved
            // with its contents.
            File.WriteAllText(Path.Combine(mDesktop, "Old name.lnk"), "shortcut");
            MultiInstanceManager.Instance.UpdateInstanceShortcutName("Old name", NewVm);

            Assert.False(File.Exists(Path.Combine(mDesktop, "Old name.lnk")));
            Assert.Equal("shortcut", File.ReadAllText(Path.Combine(mDesktop, "New name.lnk")));

            // Calling again after the old shortcut is gone must not create a new one.
            File.Delete(Path.Combine(mDesktop, "New name.lnk"));
            MultiInstanceManager.Instance.UpdateInstanceShortcutName("Old name", NewVm);
            Assert.False(File.Exists(Path.Combine(mDesktop, "New name.lnk")));
        }
    }
}
