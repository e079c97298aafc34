/*
 * Key/value row in SQLite keyed by the string Key. A static helper reads one row's Value
 * synchronously through the ISql connection resolved from the DependencyService.
 */
using ZALVERO.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using SQLite;

namespace ZALVERO.Models.Db
{
    [Preserve(AllMembers = true)]
    public class KeyValue : BaseModel
    {
        [PrimaryKey]
        public string Key { get; set; }
        public string Value { get; set; }
        public KeyValue() { }
        /// <summary>
        /// When only a key is given, Value defaults to an empty string rather than null.
        /// </summary>
        public KeyValue(string key, string value = "")
        {
            Key = key;
            Value = value;
        }
        /// <summary>
        /// Blocks on the async lookup through .Result. Any exception is swallowed and returns null,
        /// including a missing key, which sqlite-net's GetAsync reports by throwing, or an
        /// unresolved ISql. Callers cannot tell a missing key from a failure.
        /// </summary>
        public static string GetValueByKey(string key)
        {
            try
            {
                return DependencyService.Get<ISql>().GetConnectionAsync().GetAsync<KeyValue>(key).Result.Value;
            }
            catch
            {
                return null;
            }
        }
        public override string ToString() =>
            $"[ {Key} : {Value} ]";
    }
}
