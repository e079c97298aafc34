/*
 * Thin static wrappers over KeyValue storage that read a key's stored string and convert it, or
 * insert, update and delete keys. Failed conversions fall back to a default instead of throwing.
 */
using ZALVERO.Models;
using ZALVERO.Models.Db;
using ZALVERO.Shared;

namespace ZALVERO.Helpers
{
    public static class KeyValueHelper
    {
        public static string GetValueByKey(string key)
        {
            return KeyValue.GetValueByKey(key);
        }

        public static bool GetBoolByKey(string key, bool defaultValue = false)
        {
            if (bool.TryParse(KeyValue.GetValueByKey(key), out bool result))
                return result;

            return defaultValue;
        }

        /// <summary>
        /// Returns -1 when the value is missing or not an integer, so -1 also serves as the "not
        /// set" value that ProfilHelper's range check rejects.
        /// </summary>
        public static int GetIntByKey(string key)
        {
            if (!int.TryParse(KeyValue.GetValueByKey(key), out int result))
                return -1;

            return result;
        }

        public static string InsertOrUpdate(string key, string value = "")
        {
            return new KeyValue(key, value).InsertOrUpdate();
        }

        public static string Delete(string key)
        {
            return new KeyValue(key).Delete();
        }
    }
}
