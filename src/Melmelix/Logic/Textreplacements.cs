/*
 * Builds placeholder dictionaries that map keys to text, for use as replacement values. The values
 * come from today's date and, through reflection, from the public properties of an object. Both
 * methods write into the dictionary they are given and return that same instance.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Melmelix.Logic
{
    class Textreplacements
    {
        /// <summary>
        /// Adds each date key only when it is absent, so values the caller has already set win.
        /// Month and day are zero-padded: 5 March gives "03" and "05". The year is not padded, and
        /// "Datum" uses the current culture's short date format.
        /// </summary>
        public static Dictionary<string, string> CommonReplacements(Dictionary<string, string> values)
        {
            if(!values.ContainsKey("DatumJahr")) values.Add("DatumJahr", DateTime.Today.Year.ToString());
            if(!values.ContainsKey("DatumMonat")) values.Add("DatumMonat", DateTime.Today.Month.ToString("00"));
            if(!values.ContainsKey("DatumTag")) values.Add("DatumTag", DateTime.Today.Day.ToString("00"));
            if(!values.ContainsKey("Datum")) values.Add("Datum", DateTime.Today.ToShortDateString());

            return values;
        }

        public static Dictionary<string, string> Replacements(object obj, Dictionary<string, string> values) 
        {
            if (obj == null) return values;
            var properties = obj.GetType().GetProperties();
            string baseTypeName = obj.GetType().Name;
            // The key prefix is the runtime type name. The exception is a type whose direct base
            // class is anything other than ModelBase, KundeBase or Object; then the base class
            // name is used instead. For example, a type derived from ModelBase yields "Type.Prop",
            // and a type derived from Foo yields "Foo.Prop".
            if (obj.GetType().BaseType.Name != "ModelBase" && obj.GetType().BaseType.Name != "KundeBase" && obj.GetType().BaseType.Name != "Object") baseTypeName = obj.GetType().BaseType.Name;
            // Any exception, such as a duplicate key from Add, skips only that property silently;
            // the key already present keeps its value.
            foreach (var prop in properties)
            {
                try
                {
                    string name = prop.Name;
                    // An indexer property throws in GetValue and is skipped by the catch below.
                    string value = ToString(prop.GetValue(obj, null));
                    // Only properties declared as DateTime get a short date without time. A
                    // DateTime? has the type name "Nullable`1", so it falls through to ToString
                    // and keeps the time.
                    if (prop.PropertyType.Name == "DateTime")
                    {
                        values.Add(baseTypeName + "." + name, ((DateTime)prop.GetValue(obj)).ToShortDateString());
                        continue;
                    }

                    values.Add(baseTypeName + "." + name, value);
                }catch { }
            }

            return values;
        }

        private static string ToString(object o)
        {
            if (o == null) return "";
            return o.ToString();
        }
    }
}
