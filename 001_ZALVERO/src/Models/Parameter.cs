/*
 * Plain ID, name and value triple; the only constructor takes all three, so there is no
 * parameterless form.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Models
{
    [Preserve(AllMembers = true)]
    public class Parameter 
    {
        public Parameter(int parameterid, string name, string value)
        {
            ParameterID = parameterid;
            Name = name;
            Value = value;
        }
        public int ParameterID { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
