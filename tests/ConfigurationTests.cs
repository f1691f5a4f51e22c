/*
 * Checks the Configuration key-value store: typed reads and writes, named properties stored under
 * their own names, the argument checks on keys, and PropertyChanged raised with the key on writes.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Calranex.Pulse.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void GetSetAndHasValue()
        {
            var config = new Configuration();
            Assert.False(config.HasValue("LogLevel"));
            // An unset LogLevel throws while an unset LogPath gives null, so the two properties
            // treat a missing key differently.
            Assert.Throws<ArgumentException>(() => config.LogLevel);
            Assert.Null(config.LogPath);

            config.LogLevel = 2;
            config.Set("Name", "x");
            Assert.True(config.HasValue("LogLevel"));
            Assert.Equal(2, config.Get<int>("LogLevel"));
            Assert.Equal("x", config["Name"]);
            // Get does not convert, so an int value read as long throws InvalidCastException.
            Assert.Throws<InvalidCastException>(() => config.Get<long>("LogLevel"));
        }

        [Fact]
        public void BadNamesThrow()
        {
            var config = new Configuration();
            Assert.Throws<ArgumentNullException>(() => config.Get<string>(null));
            Assert.Throws<ArgumentException>(() => config.Get<string>(""));
            Assert.Throws<ArgumentException>(() => config.HasValue(""));
            // Reading a missing key through the indexer throws ArgumentException.
            Assert.Throws<ArgumentException>(() => config["missing"]);
            Assert.Throws<ArgumentNullException>(() => config[null] = 1);
        }

        [Fact]
        public void WritesRaisePropertyChangedWithTheKey()
        {
            var config = new Configuration();
            var names = new List<string>();
            config.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            config.MaxMemoryMb = 10;
            config.MaxMemoryMb = 10;
            ((IDictionary<string, object>)config).Remove("MaxMemoryMb");
            config.Clear();
            // Setting the same value twice raises the event twice, and the removal raises it with
            // the removed key. The Clear on the then-empty configuration adds no name.
            Assert.Equal(new[] { "MaxMemoryMb", "MaxMemoryMb", "MaxMemoryMb" }, names);
        }
    }
}
