/*
 * Pairs a message text with the master password: both constructors load Password from
 * DataHelper.GetMasterPass, and only the second also sets Poruka.
 */
using ZALVERO.Helpers;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models
{
    [Preserve(AllMembers = true)]
    public class HashMessage
    {
        public string Poruka { get; set; }    //Hashirana/Plain return
        public string Password { get; set; }  //Plain master password
        public HashMessage()
        {
            Password = DataHelper.GetMasterPass();
        }
        public HashMessage(string poruka)
        {
            Poruka = poruka;
            Password = DataHelper.GetMasterPass();
        }
    }
}
