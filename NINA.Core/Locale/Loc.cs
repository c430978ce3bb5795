namespace NINA.Core.Locale {
    /// <summary>Localized strings by key, read from the Locale resources.</summary>
    public sealed class Loc {
        public static Loc Instance { get; } = new Loc();

        private Loc() {
        }

        /// <summary>The string for the key in the current culture; the key itself when there is none.</summary>
        public string this[string key] => Locale.ResourceManager.GetString(key, Locale.Culture) ?? key;
    }
}
