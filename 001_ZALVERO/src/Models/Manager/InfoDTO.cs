/*
 * Holds when data was last cached and for which active year. The date and time are kept as
 * separate day-first and 24-hour strings, and DateTimeCached joins them with a space.
 */
using System;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.Manager
{
    [Preserve(AllMembers = true)]
    public class InfoDto
    {
        public string DateCached { get; set; }
        public string TimeCached { get; set; }
        public string ActiveYear  { get; set; }

        public string DateTimeCached
        {
            get
            {
                return this.DateCached + " " + this.TimeCached;
            }
        }

        public InfoDto()
        {
            
        }

        public void UpdateToDateTimeNow()
        {
            var now = DateTime.Now;
            DateCached = now.ToString("dd.MM.yyyy");
            TimeCached = now.ToString("HH:mm:ss");
        }

        /// <summary>
        /// Two objects are equal when the joined date, time and year text match; a null or
        /// non-InfoDto argument gives false.
        /// </summary>
        public bool IsEqual(object obj)
        {
            var other = obj as InfoDto;
            if (other != null)
            {
                return (DateCached + TimeCached + ActiveYear) == (other?.DateCached + other?.TimeCached + other?.ActiveYear);
            }
            return false;
        }
    }

}
