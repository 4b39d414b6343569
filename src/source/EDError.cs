/*
 * Holds one error record of message, code and source in private properties, so callers can only
 * set it and read it back as one formatted text. A new or cleared record reads "Success" with code
 * 0 and an empty source. SetError and the copy constructor overwrite all three values at once.
 */
using System;

namespace LandaLio
{
    public class EDError
    {
        private String Message { get; set; }
        private int Code { get; set; }
        private String Source { get; set; }

        public EDError()
        {
            Message = "Success";
            Code = 0;
            Source = "";
        }

        public EDError(String msg, int code, String src)
        {
            Message = msg;
            Code = code;
            Source = src;
        }

        /// <summary>
        /// Another instance's private properties can be read here because access is checked per
        /// class, not per object. A null argument throws NullReferenceException.
        /// </summary>
        public EDError(EDError err)
        {
            Message = err.Message;
            Code = err.Code;
            Source = err.Source;
        }

        //set messages
        public void SetError(String msg, int code, String src)
        {
            Message = msg;
            Code = code;
            Source = src;
        }
        public void SetError(EDError err)
        {
            Message = err.Message;
            Code = err.Code;
            Source = err.Source;
        }

        //get errors
        public String GetError()
        {
            // For a default record this gives "MESSAGE: Success", "CODE: 0" and "SOURCE: " on
            // three lines split by CRLF.
            return string.Format("MESSAGE: {0}\r\nCODE: {1}\r\nSOURCE: {2}", this.Message, this.Code, this.Source);
        }

        //clear errors
        public void ClearError()
        {
            Message = "Success";
            Code = 0;
            Source = "";
        }
    }
}
