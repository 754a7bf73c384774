/*
 * Tests two remote routes to settings. One is a WCF net.tcp RemotingService that serves a project
 * proxy, where members are named by path strings such as "Items[0].WaveformSetup.WaveformName".
 * The other is a wrapper that drives an object inside a second AppDomain until that domain is
 * unloaded.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Agilent.SS.Framework;
using Xunit;

namespace Agilent.SS.Framework.Tests
{
    [Collection("DynamicProxy")]
    public class RemotingTests
    {
        /// <summary>
        /// Binding to port 0 lets the OS pick a free loopback port; the port is read and the
        /// listener released so the service can bind it.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void WcfClientDrivesProxiedSettingsOverNetTcp()
        {
            var project = new ArbProject();
            project.Reset(1);
            int changes = 0;
            project.ValueChanged += (s, c) => changes++;
            string address = "net.tcp://127.0.0.1:" + FreePort() + "/remoting";
            Assert.NotNull(RemotingService.Start(project.Proxy, address));
            var factory = new ChannelFactory<IRemotingService>(new NetTcpBinding(), address);
            try
            {
                var client = factory.CreateChannel();
                // A path-based set goes through the proxy, so the target changes and ValueChanged
                // fires exactly once.
                client.SetValue("Items[0].WaveformSetup.WaveformName", "remote1");
                Assert.Equal("remote1", client.GetValue("Items[0].WaveformSetup.WaveformName"));
                Assert.Equal("remote1", ((ArbChannelSettings)project.Target.Items[0]).WaveformSetup.WaveformName);
                Assert.Equal(1, changes);
                Assert.Equal("System.Int64", client.GetPropertyTypeName("Items[0].WaveformSetup.WaveformLength"));
                Assert.Contains("WaveformName", client.GetMemberNames("Items[0].WaveformSetup"));

                // Registers the short name "Carrier" so text arguments can name the type;
                // TextInvoke results come back as text.
                client.AddTypeName("Carrier", typeof(Carrier).AssemblyQualifiedName);
                Assert.Equal("0", client.TextInvoke("Items[0].WaveformSetup.AddCarrier", new[] { "Carrier" }));
                Assert.Equal("1", client.TextInvoke("Items[0].WaveformSetup.DuplicateCarrier", new[] { "0" }));

                // Failed sets do not throw to the client; each ReadError call returns the next
                // message in order, and an empty string when none is waiting.
                Assert.Equal(string.Empty, client.ReadError());
                client.SetValue("Items[3].WaveformSetup.WaveformName", "x");
                client.SetValue("Items[0].WaveformSetup.NoSuchSetting", "x");
                Assert.Contains("out of range", client.ReadError());
                Assert.Contains("NoSuchSetting", client.ReadError());
                ((IClientChannel)client).Close();
            }
            finally
            {
                // Runs even when an assertion fails, so the service never stays up after the test.
                factory.Abort();
                RemotingService.Stop();
            }
        }

        [Fact]
        public void WrapperDrivesObjectInSecondAppDomainUntilUnload()
        {
            var loader = new AppDomainLoader("RemotingTests");
            // The wrapped instance is created inside the new domain, and every call on it crosses
            // the domain boundary.
            var wrapper = loader.CreateWrapper(typeof(WaveformSetup));
            wrapper.SetProperty("WaveformName", "inDomain");
            Assert.Equal("inDomain", wrapper.GetProperty("WaveformName"));
            Assert.Equal(0, wrapper.Invoke("AddCarrier", typeof(Carrier)));
            wrapper.SetProperty("Carrier[0].FrequencyOffset", 1e6);
            Assert.Equal(1e6, wrapper.GetProperty("Carrier[0].FrequencyOffset"));
            // A Wrap result can be used as a value, which replaces the whole carrier at index 0.
            wrapper.SetProperty("Carrier[0]", loader.Wrap(new Carrier { FrequencyOffset = 2e6 }));
            Assert.Equal(2e6, wrapper.GetProperty("Carrier[0].FrequencyOffset"));
            Assert.Equal("RemotingTests", loader.AppDomain.FriendlyName);

            var local = new WaveformSetup();
            // Wrap also works on a local object, and sets made through it change that local
            // instance.
            loader.Wrap(local).SetProperty("Comment", "set remotely");
            Assert.Equal("set remotely", local.Comment);
            var serialization = new SerializationSettings { MethodContext = new MethodContext() };
            // A RemotingWrapper initialized directly follows nested paths to change the inner
            // MethodContext.
            var wrapped = new RemotingWrapper();
            wrapped.Initialize(serialization);
            wrapped.SetProperty("MethodContext.IsReturnValueModified", true);
            Assert.True(serialization.MethodContext.IsReturnValueModified);

            loader.Unload();
            // Once the domain is unloaded, any call through its wrapper throws
            // AppDomainUnloadedException.
            Assert.Throws<AppDomainUnloadedException>(() => wrapper.GetProperty("WaveformName"));
        }
    }
}
