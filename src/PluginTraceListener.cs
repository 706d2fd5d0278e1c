/*
 * Forwards all trace output to the add-in's SDK logger. Object writes are turned into text with an
 * optional category prefix, and exceptions get their message and stack trace. The text then passes
 * through WriteLine, which adds a newline, to Write.
 */
using System;
using System.Xml.Serialization;

namespace QuataVik
{
    class PluginTraceListener : System.Diagnostics.TraceListener
    {
        public override void Write(string message)
        {
            // The empty callback discards the logger's answer.
            Globals.ThisAddIn.SDKAdapter.WriteInLogger(message, delegate(WriteInLogAnswer answer) { });
        }
        public override void WriteLine(string message)
        {
            Write(message + System.Environment.NewLine);
        }
        public override void WriteLine(object value)
        {
            Write(value, "");
        }
        public override void Write(object o, string category)
        {
            string strMessage = string.Empty;

            if (!string.IsNullOrEmpty(category))
            {
                strMessage = category + ":";
            }

            // Exceptions add a marker line, their message and their stack trace. Other non-null
            // objects use ToString. A null adds nothing, which leaves only the category prefix.
            if (o is Exception)
            {
                Exception except = (Exception)o;
                strMessage += ("【Exception】" + System.Environment.NewLine);
                strMessage += (except.Message + System.Environment.NewLine);
                strMessage += (except.StackTrace);
            }
            else if (o != null)
            {
                strMessage += o.ToString();
            }

            WriteLine(strMessage);
        }
    }
}
