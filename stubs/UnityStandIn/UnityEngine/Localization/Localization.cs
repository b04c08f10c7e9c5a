// Stand-in of Unity's Localization package: Locale and LocalizationSettings (selection and its change event only).
using System;

namespace UnityEngine.Localization
{
    [Serializable]
    public partial struct LocaleIdentifier
    {
        public LocaleIdentifier(string code)
        {
            Code = code;
        }

        public string Code { get; }
        public override string ToString() => Code;
    }

    public partial class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; set; }
        public string LocaleName { get; set; }

        public static Locale CreateLocale(string code)
        {
            Locale l = CreateInstance<Locale>();
            l.Identifier = new LocaleIdentifier(code);
            l.LocaleName = code;
            l.name = code;
            return l;
        }
    }
}

namespace UnityEngine.Localization.Settings
{
    public partial class LocalizationSettings : ScriptableObject
    {
        static LocalizationSettings s_instance;
        [NonSerialized]
        Locale m_selected;

        /// <summary>Never null; recreated after Engine.Reset.</summary>
        public static LocalizationSettings Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = CreateInstance<LocalizationSettings>();
                    s_instance.name = "LocalizationSettings";
                }
                return s_instance;
            }
        }

        public event Action<Locale> OnSelectedLocaleChanged;

        /// <summary>Setting it to another locale raises OnSelectedLocaleChanged.</summary>
        public static Locale SelectedLocale
        {
            // The getter only returns the locale last set here, which is null until something sets
            // one; the Localization package instead picks a locale through its startup selectors
            // when none has been selected yet.
            get { return Instance.m_selected; }
            set
            {
                LocalizationSettings s = Instance;
                if (s.m_selected == value)
                {
                    return;
                }
                s.m_selected = value;
                s.OnSelectedLocaleChanged?.Invoke(value);
            }
        }
    }
}
