/*
 * Defines the reply shapes the calendar component returns: a record of login and UI flags with a
 * type string, and a reply whose constructor sets State to 1 and Ui to false.
 */
using System;

namespace Canlender.Calender
{
    /// <summary>
    /// server response to closeApp
    /// </summary>
    class Response
    {
        public Response() 
        {
       
        }
    }

    public sealed class CalenderInfoResponse
    {
        public bool Login { get; set; }
        public string Type { get; set; }

        public bool Logining { get; set; }

        public bool Ui { get; set; }

    }

    public sealed class CalenderResponse
    {
        public int State { get; set; }

        public bool Ui { get; set; }

        public CalenderResponse() 
        {
            State = 1;
            Ui = false;
        }
    }
   
}
