/*
 * Exception type for the threading namespace; its three constructors pass the message and inner
 * exception on to Exception.
 */
using System;

namespace QProductBrowse.QProductBrowserForm.QProductBrowseThreading
{
    class CUnhandledThreadException : Exception
    {
        public CUnhandledThreadException() { }
        public CUnhandledThreadException(string message) : base(message) { }
        public CUnhandledThreadException(string message, System.Exception inner) : base(message, inner) { }
    }
}
