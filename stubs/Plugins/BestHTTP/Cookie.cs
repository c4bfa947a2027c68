// Stand-in for BestHTTP's BestHTTP.Cookies.Cookie: a name=value pair sent with a request.
namespace BestHTTP.Cookies
{
    public class Cookie
    {
        public Cookie(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }
    }
}
