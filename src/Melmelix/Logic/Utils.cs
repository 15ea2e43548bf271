/*
 * Static helpers for MD5 hex hashing, working-hour calculations, day enumeration, colour
 * brightness, trimming trailing zeros from decimals, and reflection-based copying of properties.
 * The working-hour methods combine a Tagesarbeitszeit, which gives the hours for each weekday,
 * with a list of Arbeitsfrei periods. Wochenarbeitsstunden and the single-day overloads share two
 * static caches; each cache is filled lazily on first use and cleared by ResetCache. The range
 * overload of AnzahlArbeitsstunden bypasses both caches and loads fresh data on every call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Media;
using Bauplanung.Model;

namespace Melmelix.Logic
{
    static class Utils
    {
        /// <summary>
        /// Returns 32 uppercase hex characters. The input bytes come from Encoding.Default, so the
        /// hash of non-ASCII text depends on that encoding.
        /// </summary>
        public static string GetMD5Hash(string value)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] pass = Encoding.Default.GetBytes(value);
                byte[] hash = md5.ComputeHash(pass);
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                foreach (var item in hash)
                {
                    // "X2" writes each byte as two uppercase hex digits, so 10 becomes "0A".
                    sb.Append(item.ToString("X2"));
                }
                return sb.ToString();
            }
        }
  

        /// <summary>
        /// Sums the hours of all seven DayOfWeek values from the cached Tagesarbeitszeit and
        /// ignores Arbeitsfrei periods. TotalHours keeps fractions, so 7.5 hours count as 7.5.
        /// </summary>
        public static double Wochenarbeitsstunden()
        {
            if (TagesarbeitszeitCache == null)
            {
                TagesarbeitszeitCache = new Bauplanung.Model.Tagesarbeitszeit();
            }
            var stunden = 0.0;
            foreach (DayOfWeek tag in Enum.GetValues(typeof(DayOfWeek)))
            {
                stunden += TagesarbeitszeitCache.ArbeitszeitFuerTag(tag).TotalHours;
            }
            return stunden;
        }

        /// <summary>
        /// Returns 0 when either date is missing and swaps reversed dates. It counts whole days
        /// from start, inclusive, to ende, exclusive: start Mon 08:00 and ende Wed 07:00 differ by
        /// 1 day 23 hours, so Days is 1 and only Monday counts. Unlike the double overloads, it
        /// adds TimeSpan.Hours, the hour component, as an int, so 7.5 hours count as 7.
        /// </summary>
        public static int AnzahlArbeitsstunden(DateTime? _start, DateTime? _ende)
        {
            if (!_start.HasValue || !_ende.HasValue) return 0;
            
            DateTime start = _start.Value;
            DateTime ende = _ende.Value;
            if (_start > _ende)
            {
                start = _ende.Value;
                ende = _start.Value;
            }

            List<Arbeitsfrei> arbeitsfrei;
            // The free periods are loaded through a new DBContext on every call, and that context
            // is disposed once the list is read.
            using (var context = new Bauplanung.Model.DBContext())
            {
                arbeitsfrei = Bauplanung.Model.Arbeitsfrei.GetAll(context);
            }
            var zeiten = new Bauplanung.Model.Tagesarbeitszeit();

            var tagdifferenz = ende.Subtract(start).Days;
            var stunden = 0;
            for (int r = 0; r < tagdifferenz; r++)
            {
                if (!IstArbeitsfrei(start.AddDays(r), arbeitsfrei))
                {
                    stunden += zeiten.ArbeitszeitFuerTag(start.AddDays(r).DayOfWeek).Hours;
                }
            }
            return stunden;
        }

        /// <summary>
        /// Shared by Wochenarbeitsstunden and the single-day overloads. A null value means the
        /// cache is built again on next use.
        /// </summary>
        static List<Arbeitsfrei> ArbeitsfreiCache;
        static Tagesarbeitszeit TagesarbeitszeitCache;

        /// <summary>
        /// After this call, the next single-day query loads Arbeitsfrei again through a new
        /// DBContext and creates a new Tagesarbeitszeit.
        /// </summary>
        public static void ResetCache()
        {
            ArbeitsfreiCache = null;
            TagesarbeitszeitCache = null;
        }

        /// <summary>
        /// The hours for the weekday are read first, but a day inside any free period returns 0.
        /// </summary>
        public static double AnzahlArbeitsstunden(DateTime tag)
        {
            if (ArbeitsfreiCache == null)
            {
                ArbeitsfreiCache = Bauplanung.Model.Arbeitsfrei.GetAll(new Bauplanung.Model.DBContext());
            }
            if (TagesarbeitszeitCache == null)
            {
                TagesarbeitszeitCache = new Bauplanung.Model.Tagesarbeitszeit();
            }

            var stunden = TagesarbeitszeitCache.ArbeitszeitFuerTag(tag.DayOfWeek).TotalHours;
            if (IstArbeitsfrei(tag, ArbeitsfreiCache)) return 0;
            return stunden;
        }

        /// <summary>
        /// The caller supplies the free periods, for example one list loaded once for many days, so
        /// only the Tagesarbeitszeit cache is used.
        /// </summary>
        public static double AnzahlArbeitsstunden(DateTime tag, List<Arbeitsfrei> arbeitsfreieTage)
        {
            if (TagesarbeitszeitCache == null)
            {
                TagesarbeitszeitCache = new Bauplanung.Model.Tagesarbeitszeit();
            }
            if (IstArbeitsfrei(tag, arbeitsfreieTage)) return 0;
            return TagesarbeitszeitCache.ArbeitszeitFuerTag(tag.DayOfWeek).TotalHours;

        }

        /// <summary>
        /// A linear scan that returns true when datum lies within any period, both ends inclusive.
        /// The comparisons include the time of day.
        /// </summary>
        private static bool IstArbeitsfrei(DateTime datum, List<Arbeitsfrei> arbeitsfreieTage)
        {
            foreach (var item in arbeitsfreieTage)
            {
                if (item.ErsterTag <= datum && item.LetzterTag >= datum) return true;
            }
            return false;
        }


        /// <summary>
        /// Lazily yields midnight of each day from from to thru, both inclusive: from 1st 18:00 to
        /// 3rd 06:00 gives the 1st, 2nd and 3rd. It yields nothing when thru's date is before
        /// from's.
        /// </summary>
        public static IEnumerable<DateTime> EachDay(DateTime from, DateTime thru)
        {
            for (var day = from.Date; day.Date <= thru.Date; day = day.AddDays(1))
                yield return day;
        }

        /// <summary>
        /// A negative factor scales each channel toward 0: -0.25 multiplies by 0.75, so 200 becomes
        /// 150. A positive factor moves each channel toward 255: 0.5 on 100 gives 177.5, which the
        /// byte cast truncates to 177. Alpha is kept, and factors in [-1, 1] keep channels within
        /// 0..255.
        /// </summary>
        public static Color ChangeColorBrightness(Color color, float correctionFactor)
        {
            float red = color.R;
            float green = color.G;
            float blue = color.B;

            if (correctionFactor < 0)
            {
                correctionFactor = 1 + correctionFactor;
                red *= correctionFactor;
                green *= correctionFactor;
                blue *= correctionFactor;
            }
            else
            {
                red = (255 - red) * correctionFactor + red;
                green = (255 - green) * correctionFactor + green;
                blue = (255 - blue) * correctionFactor + blue;
            }

            return Color.FromArgb(color.A, (byte)red, (byte)green, (byte)blue);
        }

        public static string NormalizePercent(decimal value)
        {
            // Dividing by 1 with many zero decimals drops trailing zeros from the decimal's scale,
            // so 12.50m gives "12.5" and 20.00m gives "20". ToString uses the current culture's
            // decimal separator.
            return (value / 1.0000000000000000000000000000m).ToString();
        }

        /// <summary>
        /// Copies every writable public property of source's runtime type onto target, including
        /// reference values as they are, and returns target. The target must be an instance of the
        /// type that declares each property, or SetValue throws.
        /// </summary>
        public static object Copy(object source, object target)
        {
            foreach (var prop in source.GetType().GetProperties())
            {
                if (prop.CanWrite) prop.SetValue(target, prop.GetValue(source, null), null);
            }
            return target;
        }

    
        /// <summary>
        /// Creates T through its parameterless constructor and copies each property of the static
        /// type R into the T property with the same case-sensitive name. Properties with no match
        /// are skipped, and a type mismatch throws.
        /// </summary>
        public static T CopyFlat<R, T>(this R quelle)
        {
            var type = typeof(T);

            var ziel = Activator.CreateInstance(type);

            var props = from PropertyDescriptor p in TypeDescriptor.GetProperties(typeof(T)) select p;

            foreach (var prop in from PropertyDescriptor p in TypeDescriptor.GetProperties(typeof(R)) select p)
            {
                // props is a deferred query, so each lookup enumerates T's property descriptors
                // again.
                var targetProp = props.FirstOrDefault(prop_ => prop_.Name == prop.Name);
                targetProp?.SetValue(ziel, prop.GetValue(quelle));
            }

            return (T)ziel;
        }

       
        /// <summary>
        /// Creates a new MyType through its parameterless constructor and copies every writable
        /// property except ID, so the copy keeps a default ID. Reference-typed values such as lists
        /// or related objects are shared with source, not cloned.
        /// </summary>
        public static MyType CloneDeep<MyType>(this MyType source)
        {
            var properties = source.GetType().GetProperties();
            var target = Activator.CreateInstance<MyType>();

            foreach (var prop in properties)
            {
                if (prop.CanWrite && prop.Name != "ID")
                {
                    prop.SetValue(target, prop.GetValue(source, null), null);
                }
            }
            return target;
        }

        /// <summary>
        /// Shallow copy of the list: the items are the same objects.
        /// </summary>
        public static List<T> Clone<T>(this List<T> source)
        {
            return new List<T>(source);
        }

        /// <summary>
        /// A copy without ID that refers to the same Gewerk object as source.
        /// </summary>
        public static Geraet CloneDeepMitGewerk(Geraet source)
        {
            Geraet target = CloneDeep(source);
            target.Gewerk = source.Gewerk;
            return target;
        }

        /// <summary>
        /// Same as the Geraet overload: a copy without ID that shares source's Gewerk.
        /// </summary>
        public static Leistungsgeraet CloneDeepMitGewerk(Leistungsgeraet source)
        {
            Leistungsgeraet target = CloneDeep(source);
            target.Gewerk = source.Gewerk;
            return target;
        }
    }
}
