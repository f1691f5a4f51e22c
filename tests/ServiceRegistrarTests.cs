/*
 * Tests ServiceRegistrar.RegisterAllServices with two registrars that append to one static list.
 * One test scans this assembly twice inside a new AppDomain and reads the recorded calls back
 * through domain data. Another test checks that an empty assembly array throws ArgumentException.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Calranex.Pulse.Tests
{
    /// <summary>
    /// Registrars of this assembly; they only record their calls.
    /// </summary>
    public class FirstRegistrar : IServiceRegistrar
    {
        /// <summary>
        /// SecondRegistrar inherits this field, so both registrars share one list, and each
        /// AppDomain holds its own copy.
        /// </summary>
        internal static List<string> Calls = new List<string>();
        /// <summary>
        /// GetType().Name gives the runtime type, which lets entries name either registrar.
        /// </summary>
        public void LoadConfiguration() { Calls.Add("load " + GetType().Name); }
        public void RegisterServices() { Calls.Add("register " + GetType().Name); }
    }

    public class SecondRegistrar : FirstRegistrar { }

    public class ServiceRegistrarTests
    {
        [Fact]
        public void EveryLoadComesBeforeAnyRegisterAndAnAssemblyIsScannedOnce()
        {
            // A fresh domain, so no earlier scan of this assembly counts.
            AppDomain domain = AppDomain.CreateDomain("registrars", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // ScanTwice runs inside the new domain, so it touches only that domain's static
                // list.
                domain.DoCallBack(ScanTwice);
                var calls = (string[])domain.GetData("calls");
                // Two registrars times load and register gives 4, while a repeated scan would give
                // 8.
                Assert.Equal(4, calls.Length);
                Assert.All(calls, c => Assert.EndsWith("Registrar", c));
                Assert.StartsWith("load", calls[0]);
                Assert.StartsWith("load", calls[1]);
                Assert.StartsWith("register", calls[2]);
                Assert.StartsWith("register", calls[3]);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        static void ScanTwice()
        {
            ServiceRegistrar.RegisterAllServices(typeof(FirstRegistrar).Assembly);
            ServiceRegistrar.RegisterAllServices(typeof(FirstRegistrar).Assembly);
            // An array is handed back as domain data because the calling domain cannot read this
            // domain's list.
            AppDomain.CurrentDomain.SetData("calls", FirstRegistrar.Calls.ToArray());
        }

        [Fact]
        public void AnEmptyListOfAssembliesThrows()
        {
            Assert.Throws<ArgumentException>(() => ServiceRegistrar.RegisterAllServices(new System.Reflection.Assembly[0]));
        }
    }
}
