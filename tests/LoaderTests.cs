using System;
using System.IO;
using Nexus;
using Xunit;

// The loader keeps its add-ins and the server settings in static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nexus.Tests
{
    public class LoaderTests
    {
        private static readonly string Extensions = Path.Combine(AppContext.BaseDirectory, "extensions");

        [Fact]
        public void InitializeAppliesTheExampleExtensionRules()
        {
            Module1.fk = Module1.fw = null;
            Module1.ev = false;
            Module1.fd = Module1.fg = true;

            RomeExtLoader.Initialize();

            Assert.True(Module1.ev);
            Assert.Equal(new[] { "KIT_MEDIC" }, Module1.fk);
            Assert.False(Module1.fd);
            Assert.Equal(new[] { "DEFIB", "KNV-1" }, Module1.fw);
            Assert.False(Module1.fg);
        }

        [Fact]
        public void FileThatIsNoAssemblyEndsTheScanQuietly()
        {
            string junk = Path.Combine(Extensions, "junk.dll");
            File.WriteAllText(junk, "not an assembly");
            try {
                RomeExtLoader.Initialize();
            } finally {
                File.Delete(junk);
            }
        }
    }
}
