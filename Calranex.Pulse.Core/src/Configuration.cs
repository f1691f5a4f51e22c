/*
 * Keeps named settings in one string-keyed dictionary that the typed properties, the indexer and
 * the IDictionary members all share, and raises PropertyChanged with the key on indexer writes,
 * adds and removes. Each typed property uses its own name as the key and goes through Get and Set.
 * Set funnels into the indexer setter, which rejects null and empty names. Reading a missing key
 * throws for value types and yields null for reference types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Calranex.Pulse {
  public class Configuration : IDictionary<string, object>, INotifyPropertyChanged {
    /// <summary>
    /// Single store behind every member; keys are case-sensitive under the default string comparer.
    /// </summary>
    Dictionary<string, object> settings = new Dictionary<string, object>();

    public string GoogleMapsApiKey {
      get {
        return this.Get<string>("GoogleMapsApiKey");
      }
      set {
        this.Set<string>("GoogleMapsApiKey", value);
      }
    }
    /// <summary>
    /// Value-type properties such as this one throw ArgumentException from Get when read before
    /// they are first set.
    /// </summary>
    public int LogLevel {
      get {
        return this.Get<int>("LogLevel");
      }
      set {
        this.Set<int>("LogLevel", value);
      }
    }
    public string LogPath {
      get {
        return this.Get<string>("LogPath");
      }
      set {
        this.Set<string>("LogPath", value);
      }
    }
    public int MaxCPUPercent {
      get {
        return this.Get<int>("MaxCPUPercent");
      }
      set {
        this.Set<int>("MaxCPUPercent", value);
      }
    }
    public int MaxMemoryMb {
      get {
        return this.Get<int>("MaxMemoryMb");
      }
      set {
        this.Set<int>("MaxMemoryMb", value);
      }
    }
    public string SettingsPath {
      get {
        return this.Get<string>("SettingsPath");
      }
      set {
        this.Set<string>("SettingsPath", value);
      }
    }
    public bool IntroShown {
      get {
        return this.Get<bool>("IntroShown");
      }
      set {
        this.Set<bool>("IntroShown", value);
      }
    }
    public bool ThrottlingEnabled {
      get {
        return this.Get<bool>("ThrottlingEnabled");
      }
      set {
        this.Set<bool>("ThrottlingEnabled", value);
      }
    }

    public Guid UserId {
      get {
        return this.Get<Guid>("UserId");
      }
      set {
        this.Set<Guid>("UserId", value);
      }
    }

    /// <summary>
    /// Unlike TryGetValue, a missing key throws ArgumentException rather than returning null.
    /// </summary>
    public object this[string name] {
      get {
        if (name == null) {
          throw new ArgumentNullException("name");
        }

        if (name == "") {
          throw new ArgumentException("name");
        }

        if (settings.ContainsKey(name)) {
          return settings[name];
        } else {
          throw new ArgumentException("name");
        }
      }
      set {
        if (name == null) {
          throw new ArgumentNullException("name");
        }

        if (name == "") {
          throw new ArgumentException("name");
        }

        // Adds or overwrites, and PropertyChanged fires on every write even when the value is
        // unchanged.
        settings[name] = value;
        OnPropertyChanged(name);
      }
    }

    /// <summary>
    /// Empties the store without raising PropertyChanged.
    /// </summary>
    public void Clear() {
      settings.Clear();
    }

    public T Get<T>(string name) {
      if (name == null) {
        throw new ArgumentNullException("name");
      }

      if (name == "") {
        throw new ArgumentException("name");
      }

      if (settings.ContainsKey(name)) {
        // The cast unboxes, so the stored type must match T exactly: an int stored under a key
        // that is read as long throws InvalidCastException.
        return (T)settings[name];
      } else if (typeof(T).IsValueType) {
        throw new ArgumentException("name");
      } else {
        return default(T);
      }
    }
    /// <summary>
    /// Routes through the indexer setter, so it inherits the name checks and the change event.
    /// </summary>
    public void Set<T>(string name, T item) {
      this[name] = item;
    }

    public bool HasValue(string name) {
      if (name == null) {
        throw new ArgumentNullException("name");
      }

      if (name == "") {
        throw new ArgumentException("name");
      }

      return settings.ContainsKey(name);
    }

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged(string propertyName) {
      if (PropertyChanged != null) {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    #endregion

    #region IDictionary

    /// <summary>
    /// Dictionary.Add throws on a duplicate key before the event fires, and unlike the indexer this
    /// path does not reject an empty key.
    /// </summary>
    void IDictionary<string, object>.Add(string key, object value) {
      settings.Add(key, value);
      OnPropertyChanged(key);
    }

    bool IDictionary<string, object>.ContainsKey(string key) {
      return settings.ContainsKey(key);
    }

    /// <summary>
    /// Returns the dictionary's live key view, which reflects later changes.
    /// </summary>
    public ICollection<string> Keys {
      get {
        return settings.Keys;
      }
    }

    /// <summary>
    /// The change event is raised even when the key was absent and false is returned.
    /// </summary>
    bool IDictionary<string, object>.Remove(string key) {
      var result = settings.Remove(key);
      OnPropertyChanged(key);
      return result;
    }

    bool IDictionary<string, object>.TryGetValue(string key, out object value) {
      return settings.TryGetValue(key, out value);
    }

    public ICollection<object> Values {
      get {
        return settings.Values;
      }
    }

    void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) {
      settings.Add(item.Key, item.Value);
      OnPropertyChanged(item.Key);
    }

    /// <summary>
    /// True only when the key is present with an equal value.
    /// </summary>
    bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) {
      return settings.Contains(item);
    }

    void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) {
      ((ICollection<KeyValuePair<string, object>>)settings).CopyTo(array, arrayIndex);
    }

    int ICollection<KeyValuePair<string, object>>.Count {
      get {
        return settings.Count;
      }
    }

    bool ICollection<KeyValuePair<string, object>>.IsReadOnly {
      get {
        return false;
      }
    }

    bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) {
      // Removes the pair only where both the key and the value match.
      var result = ((ICollection<KeyValuePair<string, object>>)settings).Remove(item);
      OnPropertyChanged(item.Key);
      return result;
    }

    /// <summary>
    /// Changing settings during enumeration makes the enumerator throw InvalidOperationException.
    /// </summary>
    IEnumerator<KeyValuePair<string, object>> IEnumerable<KeyValuePair<string, object>>.GetEnumerator() {
      return settings.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
      return settings.GetEnumerator();
    }

    #endregion

  }
}
