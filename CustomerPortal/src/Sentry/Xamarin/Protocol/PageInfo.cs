/*
 * Holds a page name and its base type name as two internal settable strings.
 */
namespace Sentry.Xamarin.Protocol
{
    internal class PageInfo
    {
        internal string Name { get; set; }
        internal string BaseType { get; set; }
    }
}
