/*
 * Saves a list of DataCategory objects, together with the time of saving, to one file next to the
 * running assembly, using DataContractSerializer on a KeyValuePair of date and list. Load reads
 * the file once and caches both the list and the date. LastUpdated calls Load when no date is
 * cached. Save writes the file and then clears both caches, so the next read comes from disk
 * again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;

namespace Calranex.Pulse.Categories
{
    /// <summary>
    /// Used to save and load categories.
    /// </summary>
    class CategoryStore : ICategoryStore
    {
        /// <summary>
        /// Null until a Load succeeds, and reset to null by Save.
        /// </summary>
        DateTime? lastUpdated;
        IEnumerable<DataCategory> categories;

        public CategoryStore()
        {
        }

        public DateTime? LastUpdated
        {
            get
            {
                // If the file is missing or unreadable, Load leaves this null, so every read of
                // LastUpdated tries the file again.
                if (!lastUpdated.HasValue)
                {
                    Load();
                }

                return lastUpdated;
            }
        }

        public IEnumerable<DataCategory> Load()
        {
            if (categories == null)
            {
                string categoryFolder = GetCategoryFolder();

                // Nothing is cached on this path, so the caller gets null.
                if (!Directory.Exists(categoryFolder))
                {
                    return null;
                }

                // A missing file (FileNotFoundException derives from IOException) or a corrupt one
                // is swallowed. The cache stays null, the method returns null, and a later call
                // tries again.
                try
                {
                    using (FileStream s = File.OpenRead(GetCategoryFilePath()))
                    {
                        DataContractSerializer f = new DataContractSerializer(typeof(KeyValuePair<DateTime, List<DataCategory>>));
                        KeyValuePair<DateTime, List<DataCategory>> stored = (KeyValuePair<DateTime, List<DataCategory>>)f.ReadObject(s);
                        lastUpdated = stored.Key;
                        categories = stored.Value;
                    }
                }
                catch (SerializationException)
                {
                }
                catch (IOException)
                {
                }
            }

            // After the first successful read, the cached list is returned without opening the
            // file again.
            return categories;
        }

        public void Save(IEnumerable<DataCategory> categories)
        {
            string categoryFolder = GetCategoryFolder();

            if (!Directory.Exists(categoryFolder))
            {
                Directory.CreateDirectory(categoryFolder);
            }

            // File.Create overwrites any earlier file, and the stored date is UTC. The caches are
            // emptied, so the next Load reads what is saved here.
            using (FileStream s = File.Create(GetCategoryFilePath()))
            {
                DataContractSerializer f = new DataContractSerializer(typeof(KeyValuePair<DateTime, List<DataCategory>>));
                // A null argument is stored as a null list. Otherwise the items are copied into a
                // new List, so later changes to the caller's collection are not written.
                f.WriteObject(s, new KeyValuePair<DateTime, List<DataCategory>>(DateTime.UtcNow, categories == null ? null : new List<DataCategory>(categories)));
            }
            this.categories = null;
            lastUpdated = null;
        }

        string GetCategoryFilePath()
        {
            return Path.Combine(GetCategoryFolder(), "Categories.bin");
        }

        string GetCategoryFolder()
        {
            // The folder is the directory of the executing assembly's file.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
    }
}
