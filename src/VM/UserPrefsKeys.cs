namespace VM
{
    /// <summary>
    /// A user preference's key, with the type of its value and the value it has until the user sets
    /// one.
    /// </summary>
    public class UserPrefsKeys<T>
    {
        public string Key { get; }
        public T DefaultValue { get; }

        public UserPrefsKeys(string key, T defaultValue = default)
        {
            Key = key;
            DefaultValue = defaultValue;
        }

        public override string ToString() => Key;
    }
}
