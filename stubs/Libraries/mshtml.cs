// Stand-in for the mshtml DOM interop classes the code casts HtmlElement.DomElement to.
namespace mshtml
{
    public interface HTMLDivElement { string innerText { get; } }

    public class HTMLDivElementClass : HTMLDivElement
    {
        public string className { get; set; }
        public string innerText { get; set; }
    }

    public class HTMLInputElementClass { public string defaultValue { get; set; } }
}
