/*
 * List row for a history entry: file name and path, a timestamp and a count. It has no logic of
 * its own.
 */
using System;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.ListViewItem
{
    [Preserve(AllMembers = true)]
    public class HistoryItem
    {
        public string FileName { get; set; }
        public DateTime DateTime { get; set; }
        public string FilePath { get; set; }
        public int Count { get; set; }
    }
}
