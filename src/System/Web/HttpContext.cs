namespace System.Web
{
    internal class HttpContext
    {
        public HttpContext()
        {
        }
    }
}
