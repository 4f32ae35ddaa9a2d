/*
 * Shapes the JSON body is bound to: a Request holds a target id, a KeyValues set and Profile
 * entries, each with its own KeyValues; Response1 holds only a status string.
 */
using System.Collections.Generic;
using System.Web;


namespace callback_localtext
{
    /// <summary>
    /// Every member is a string, so counts and flags arrive as text and no format is checked here.
    /// </summary>
    public class KeyValues
    {
        public string Membercode { get; set; }
        public string activedays_cnt{ get; set; }
        public string deviceconnected{ get; set; }
        public  string hhs{ get; set; }
        public string appversion{ get; set; }
        
        public string todayactivedayactivityname{ get; set; }
        public string todayactivedayreceived{ get; set; }
        public string todayscalorycount{ get; set; }
        public string todaysstepcount{ get; set; }
        public string totalactivedayformonth { get; set; }

    }
    public class Profile
    {
        public KeyValues key_values { get; set; }
        public string email { get; set; }
        public string identity { get; set; }
        public List<string> all_identities { get; set; }
        public string objectId { get; set; }
        public string phone { get; set; }
    }
    public class Request
    {
        public int targetId { get; set; }
        public KeyValues key_values { get; set; }
        public List<Profile> profiles { get; set; }
    }
    public class Response1
    {
        public string Status { get; set; }
    }
}
