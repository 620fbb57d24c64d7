/*
 * Holds a reply's HTTP status code and body text as public, mutable fields.
 */
using System;
using System.Net;

namespace SymeRia.Services
{
    public class WebServiceResponse
    {
        public HttpStatusCode StatusCode;
        public String Content;
    }
}
