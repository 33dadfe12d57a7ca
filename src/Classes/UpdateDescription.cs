/*
 * Data contracts that are read and written as JSON. UpdateDescription holds an update's notes per
 * language, as loaded from the description file, and returns the lines for one culture joined by
 * newlines. UpdateInfo records whether automatic update checks are on.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using DevExpress.XtraPrinting.Native;

namespace Updater.Classes
{
    [DataContract]
    public class LangDescription
    {
        [DataMember(Name = "language")]
        public string Language { get; set; }

        [DataMember(Name = "description")]
        public string[] Description { get; set; }
    }
    [DataContract]
    public class UpdateDescription
    {

        [DataMember(Name = "items")]
        public LangDescription[] Items { get; set; }

        public string GetLocalizationDescription(CultureInfo culture)
        {

            // The stored language is lowercased before it is compared with the culture's
            // two-letter code, so "RU" matches ru-RU; the first matching entry wins.
            var langDescription = Items.FirstOrDefault(e => e.Language.ToLower() == culture.TwoLetterISOLanguageName);

            var desc = langDescription?.Description;

            // If no language matches, or the matching entry has no lines, the result is an empty
            // string rather than null.
            if (desc == null || desc.IsEmpty())
                return string.Empty;

            return string.Join(Environment.NewLine, desc);
        }
    }

    [DataContract]
    public class UpdateInfo
    {
        [DataMember]
        public bool IsAutoCheckEnabled { get; set; }
    }
}
